/*
 * Base for setup steps: SetUpType chooses which controller event SetUp joins, fired in the
 * controller's Start before data is loaded, in its OnDisable, or in its OnEnable.
 */
using System;
using UnityEngine;

//程序事件订阅
public abstract class MiniGameSetUp : MonoBehaviour
{
    public enum Type
    {
        OnStart,
        OnDisable,
        OnEnable,
    }

    /// <summary>
    /// Read only in Awake, so changing it later does not move the subscription; the default is
    /// OnStart.
    /// </summary>
    public Type SetUpType;

    public MiniGameController controller
    {
        get { return transform.GetComponent<MiniGameController>(); }
    }

    public void Awake()
    {
        if (controller)
        {
            switch (SetUpType)
            {
                case Type.OnStart:
                    controller.StartSetUpAction += SetUp;
                    break;
                case Type.OnDisable:
                    controller.DisableSetUpAction += SetUp;
                    break;
                case Type.OnEnable:
                    controller.EnableSetUpAction += SetUp;
                    break;
            }
        }
        else
        {
            throw new Exception("找不到MiniGameController");
        }
    }

    public abstract void SetUp();
}
