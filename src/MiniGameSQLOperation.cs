/*
 * Base for save and load steps: Awake subscribes Load to the controller's load event, raised once
 * in its Start after setup, and Save to its save event, raised with each clicked node after that
 * node's click behaviours finish.
 */
using System;
using UnityEngine;

public abstract class MiniGameSQLOperation : MonoBehaviour
{
    public int LevelInGame = 0;
    public int SceneInLevel = 0;
    public string Key;

    public MiniGameController controller
    {
        get { return transform.GetComponent<MiniGameController>(); }
    }

    public void Awake()
    {
        //添加保存加载行为到Controller
        if (controller)
        {
            controller.SQLLoadAction += Load;
            controller.SQLSaveAction += Save;
        }
        else
        {
            throw new Exception("找不到MiniGameController");
        }
    }

    public abstract void Load();

    public abstract void Save(GameObject go);
}
