/*
 * Base for click behaviours: Awake subscribes NodeClick to the controller's ClickAction, so each
 * legal click runs it for the clicked node and for that node's click group, and saving waits until
 * it finishes.
 */
using System;
using UnityEngine;
using System.Threading.Tasks;

public abstract class MiniGameNodeClick : MonoBehaviour
{
    public MiniGameController controller
    {
        get { return transform.GetComponent<MiniGameController>(); }
    }

    public void Awake()
    {
        // 1. 保存点击行为
        // 2. 注册到MiniGameController
        if (controller)
        {
            controller.ClickAction += NodeClick;
        }
        else
        {
            throw new Exception("找不到MiniGameController");
        }
    }

    public abstract Task NodeClick(GameObject clickedGO);
}
