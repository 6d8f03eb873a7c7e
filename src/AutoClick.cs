/*
 * Shows clickButton and, after clickDelay milliseconds, sends it a synthetic pointer click, either
 * when Close is called or, with fireOnEnable set, each time the object is enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Threading.Tasks;

public class AutoClick : MonoBehaviour
{
    [SerializeField]
    int clickDelay;
    [SerializeField]
    GameObject clickButton;
    [SerializeField]
    bool fireOnEnable;

    private void OnEnable()
    {
        if (fireOnEnable)
        {
            Close();
        }
    }

    public async void Close()
    {
        clickButton.SetActive(true);
        await Task.Delay(clickDelay);
        var eventData = new PointerEventData(EventSystem.current);
        ExecuteEvents.Execute(clickButton, eventData, ExecuteEvents.pointerClickHandler);
    }
}
