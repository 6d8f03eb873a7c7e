/*
 * On completion, destroys every child found by a name in DestroyNames under each object in
 * DestroyChildGOs.
 */
using UnityEngine;
using System.Threading.Tasks;

public class MiniGameCompleteDestroyChild : MiniGameCompleteAction
{
    public GameObject[] DestroyChildGOs;
    public string[] DestroyNames;

    public override async Task OnComplete()
    {
        foreach (var childGO in DestroyChildGOs)
        {
            foreach (var name in DestroyNames)
            {
                // Each parent and name pair is looked up separately, so 2 parents and 3 names make
                // 6 lookups; a missing child is skipped.
                var child = childGO.transform.Find(name);
                if (child)
                {
                    Destroy(child.gameObject);
                }
            }
        }
    }
}
