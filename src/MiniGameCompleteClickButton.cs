/*
 * On completion, shows clickButton, waits clickDelay milliseconds and then sends it a synthetic
 * pointer click, so the controller's completion wait lasts at least that delay.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Threading.Tasks;

public class MiniGameCompleteClickButton : MiniGameCompleteAction
{
    [SerializeField]
    int clickDelay;
    [SerializeField]
    GameObject clickButton;

    public override async Task OnComplete()
    {
        clickButton.SetActive(true);
        await Task.Delay(clickDelay);
        var eventData = new PointerEventData(EventSystem.current);
        ExecuteEvents.Execute(clickButton, eventData, ExecuteEvents.pointerClickHandler);
    }
}
