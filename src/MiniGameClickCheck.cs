/*
 * Base for click rules: Awake adds Check to the MiniGameController on the same object, which lets
 * a node click through only when every registered check returns true.
 */
using System;
using UnityEngine;

public abstract class MiniGameClickCheck : MonoBehaviour
{
    public MiniGameController controller
    {
        get { return transform.GetComponent<MiniGameController>(); }
    }

    public void Awake()
    {
        //添加到Controller
        if (controller)
        {
            controller.MiniGameClickChecks.Add(Check);
        }
        else
        {
            throw new Exception("找不到MiniGameController");
        }
    }

    public abstract bool Check(GameObject go);
}
