/*
 * Base for completion effects: Awake subscribes OnComplete to the controller's CompleteAction, and
 * the controller starts every subscribed task and waits for all of them each time its completion
 * check passes.
 */
using System;
using UnityEngine;
using System.Threading.Tasks;

public abstract class MiniGameCompleteAction : MonoBehaviour
{
    public MiniGameController controller
    {
        get { return transform.GetComponent<MiniGameController>(); }
    }

    public void Awake()
    {
        //1. 保存行为
        //2. 添加到Controller 
        if (controller)
        {
            controller.CompleteAction += OnComplete;
        }
        else
        {
            throw new Exception("找不到MiniGameController");
        }
    }

    public abstract Task OnComplete();
}
