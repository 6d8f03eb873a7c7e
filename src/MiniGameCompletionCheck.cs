/*
 * Base for completion rules: Awake adds Check to the controller's list, and the controller treats
 * the game as complete when all or any of these checks pass, depending on NeedAllComplete.
 */
using System;
using UnityEngine;

//游戏检查二级检查
//结果返回到MiniGameController
public abstract class MiniGameCompletionCheck : MonoBehaviour
{
    public void Awake()
    {
        MiniGameController gameController = transform.GetComponent<MiniGameController>();

        //1. 保存检查行为
        //2. 添加到Controller

        if (gameController)
        {
            gameController.MiniGameCompletionChecks.Add(Check);
        }
        else
        {
            throw new Exception("找不到MiniGameController");
        }
    }

    public abstract bool Check(MiniGameController controller);
}
