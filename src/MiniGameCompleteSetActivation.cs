/*
 * On completion, hides InactiveGO and then shows ActiveGO; because hiding runs first, an object
 * listed in both ends up active.
 */
using UnityEngine;
using System.Threading.Tasks;

public class MiniGameCompleteSetActivation : MiniGameCompleteAction
{
    public GameObject[] ActiveGO;
    public GameObject[] InactiveGO;

    public override async Task OnComplete()
    {
        foreach (var inactiveGO in InactiveGO)
        {
            inactiveGO.SetActive(false);
        }

        foreach (var activeGO in ActiveGO)
        {
            activeGO.SetActive(true);
        }
    }
}
