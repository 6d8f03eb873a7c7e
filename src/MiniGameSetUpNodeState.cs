/*
 * Base for per-node state setters: Awake subscribes StateSetUp to the SetUpNodeState event of the
 * MiniGameNodeStateSetUp on the same object, and throws if that component is absent.
 */
using System;
using UnityEngine;

//设置结点状态
public abstract class MiniGameSetUpNodeState : MonoBehaviour
{
    public MiniGameNodeStateSetUp stateSetUp
    {
        get { return transform.GetComponent<MiniGameNodeStateSetUp>(); }
    }

    private void Awake()
    {
        if (stateSetUp)
        {
            stateSetUp.SetUpNodeState += StateSetUp;
        }
        else
        {
            throw new Exception("找不到MiniGameNodeStateSetUp");
        }
    }

    public abstract void StateSetUp(GameObject go, int state);
}
