/*
 * Base for swap effects: Awake subscribes Swap to the SwapBehavior event of the MiniGameSwapClick
 * on the same object, throwing if none is there; Swap receives the two objects to exchange.
 */
using System;
using UnityEngine;
using System.Threading.Tasks;

//交换行为
//保存交换后的结果
//注册到脚本
public abstract class MiniGameSwapBehavior : MonoBehaviour
{
    public MiniGameSwapClick swapClick
    {
        get { return transform.GetComponent<MiniGameSwapClick>(); }
    }

    public void Awake()
    {
        if (swapClick)
        {
            swapClick.SwapBehavior += Swap;
        }
        else
        {
            throw new Exception("找不到MiniGameSwapClick");
        }
    }

    public abstract Task Swap(GameObject go1, GameObject go2);
}
