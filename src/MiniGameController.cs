/*
 * Drives one mini-game: Awake gives every node a pointer-click trigger, and a click that passes
 * the pause, lock and click checks runs all click behaviours on the node and its group at once,
 * saves each clicked object, then runs the completion check. That check first re-checks each
 * parent controller, then, if complete and not paused, starts all completion actions and optionally
 * pauses.
 * Setup, load, save, click rules and completion rules come from sibling components that subscribe
 * in their own Awake, before Start fires setup and load. The Image on ReturnButton doubles as a
 * lock while a click is processed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using System.Linq;

[DisallowMultipleComponent] //一个物体只有一个这个脚本
public class MiniGameController : MonoBehaviour
{
    [SerializeField] [Space(10f)]
    MiniGameController[] ParentControllers;
    [Space(10f)]
    public GameObject[] Nodes;
    [SerializeField] [Space(10f)]
    GameObject ReturnButton;
    /// <summary>
    /// Each entry makes a click on ClickGO also click every object in GroupGOs; Awake copies these
    /// into ClickGroupDic.
    /// </summary>
    public ClickGroup[] clickGroup;
    [Space(10f)]
    public bool PauseOnComplete;
    [Space(10f)]
    public bool CompletionChecksOnUpdate;
    [Space(10f)]
    public bool NeedAllComplete;
    [Space(10f)]
    public bool RecordClickOrder;
    /// <summary>
    /// Once ClickOrder holds this many entries it is emptied after the completion check; 0 means it
    /// is never emptied.
    /// </summary>
    public int MaxClickOrderCount;
    /// <summary>
    /// Set when the game completes with PauseOnComplete; nothing in this class clears it, so every
    /// later node click is then ignored and the completion actions do not run again.
    /// </summary>
    bool Pause;
    [Space(10f)]
    public bool NodeHasClickEvent = true;
    public List<Predicate<MiniGameController>> MiniGameCompletionChecks = new List<Predicate<MiniGameController>>(); //四级检查

    public List<Predicate<GameObject>> MiniGameClickChecks = new List<Predicate<GameObject>>(); //游戏检查点击  

    [NonSerialized]
    public List<GameObject> ClickOrder = new List<GameObject>();
    public Dictionary<GameObject, GameObject[]> ClickGroupDic = new Dictionary<GameObject, GameObject[]>();

    public event Func<GameObject, Task> ClickAction; //交换行为等
    public event Func<Task> CompleteAction; //完成行为
    public event Action<GameObject> SQLSaveAction;
    public event Action SQLLoadAction;
    public event Action StartSetUpAction;
    public event Action DisableSetUpAction;
    public event Action EnableSetUpAction;

    [Serializable]
    public class ClickGroup
    {
        public GameObject ClickGO;
        public GameObject[] GroupGOs;
    }

    //委托的绑定必须放在Awake 
    // 里面的初始化通过Star处理

    void Awake()
    {
        // Nodes without an EventTrigger get one, and each callback captures its node so the click
        // always reports that node.
        foreach (var node in Nodes)
        {
            if (node.GetComponent<EventTrigger>() == null)
            {
                node.AddComponent<EventTrigger>();
            }

            if (NodeHasClickEvent == true)
            {
                EventTrigger.Entry entry = new EventTrigger.Entry();
                //设置事件类型
                entry.eventID = EventTriggerType.PointerClick;
                //回调方法
                entry.callback.AddListener(e => OnPointerClick(node));

                //添加事件
                node.GetComponent<EventTrigger>().triggers.Add(entry);
            }
        }

        foreach (var click in clickGroup)
        {
            // Dictionary.Add throws if two groups share the same ClickGO.
            ClickGroupDic.Add(click.ClickGO, click.GroupGOs);
        }
    }

    //顺序:从Controller的Awake开始.到Nodes和gameSceneManager.instance初始化后 
    //再初始化SetUp和SQL加载
    void Start()
    {
        //初始化游戏
        StartSetUpAction?.Invoke();

        //加载数据库
        SQLLoadAction?.Invoke();
    }

    private void OnEnable()
    {
        EnableSetUpAction?.Invoke();
    }

    private void OnDisable()
    {
        DisableSetUpAction?.Invoke();
    }

    private async void Update()
    {
        // Holds the same lock as a click, so a check whose completion actions are still running
        // is awaited before the next frame starts another.
        if (CompletionChecksOnUpdate == true && ReturnButton.GetComponent<Image>().raycastTarget == true)
        {
            ReturnButton.GetComponent<Image>().raycastTarget = false;
            await CheckCompletion();
            ReturnButton.GetComponent<Image>().raycastTarget = true;
        }
    }

    async void OnPointerClick(GameObject go)
    {
        // The raycastTarget flag acts as a lock: it stays cleared through the click behaviours and
        // completion check, so a click arriving meanwhile is dropped, and it is restored only
        // after those awaits finish.
        if (ReturnButton.GetComponent<Image>().raycastTarget == true && !Pause && IsLegalClick(go))
        {
            //锁定
            ReturnButton.GetComponent<Image>().raycastTarget = false;

            if (RecordClickOrder)
            {
                // Recorded before the click behaviours and completion check, so completion checks
                // can already see this click in ClickOrder.
                ClickOrder.Add(go);
            }

            //点击行为
            var ToDos = new List<Task>();
            ToDos.Add(Click(go));

            // Group members are clicked concurrently with the node and each is saved separately by
            // Click; a member's own group is not followed.
            if (ClickGroupDic.ContainsKey(go))
            {
                foreach (var group in ClickGroupDic[go])
                {
                    ToDos.Add(Click(group));
                }
            }
            await Task.WhenAll(ToDos);

            // Runs only after every click task, saving included, has finished, so completion
            // checks see the new state.
            await CheckCompletion();

            //解锁
            ReturnButton.GetComponent<Image>().raycastTarget = true;
        }
    }

    public async Task Click(GameObject go)
    {
        var ToDos = new List<Task>();
        if (ClickAction != null)
        {
            // Each handler is called on its own through the invocation list, because invoking the
            // multicast delegate directly would return only the last handler's task and the rest
            // could not be awaited.
            foreach (Func<GameObject, Task> action in ClickAction.GetInvocationList())
            {
                ToDos.Add(action(go));
            }
        }
        // Saving waits until all click behaviours for this object finish, so the saved state is
        // the state after the click.
        await Task.WhenAll(ToDos);

        //存储
        SQLSaveAction?.Invoke(go);
    }

    //这函数其实不需要async? 因为父Controller是根据子Controller的状态决定的,需要等待
    //预加载只是保证进度到达这里才开始执行这个函数,不前往下一个场景
    //这个函数如果全是同步函数,调用的情况下,由于点击(交换行为)是异步函数,不会在交换之前进行这个函数,所以结果不会受影响
    //(加载和交换同时执行.只有当每个交换完成,再执行这个函数)
    async Task CheckCompletion()
    {
        var ToDos = new List<Task>();
        // Parent checks start first and run alongside this controller's completion actions; all
        // are awaited together before RecordOrder.
        foreach (var ParentController in ParentControllers)
        {
            ToDos.Add(ParentController.CheckCompletion());
        }

        // Once paused, the completion actions are not started again.
        if (IsComplete && !Pause)
        {
            //完成事件
            if (CompleteAction != null)
            {
                foreach (Func<Task> action in CompleteAction.GetInvocationList())
                {
                    ToDos.Add(action());
                }
            }

            //暂停游戏
            if (PauseOnComplete == true)
            {
                // Set as the actions start, not after they finish, so clicks are refused even
                // while completion actions are still running.
                Pause = true;
            }
        }

        //异步检查
        await Task.WhenAll(ToDos);

        RecordOrder();
    }

    void RecordOrder()
    {
        // Example: with MaxClickOrderCount 3, the third recorded click is still visible to the
        // completion check, then the list is replaced by an empty one.
        if (RecordClickOrder == true && MaxClickOrderCount != 0)
        {
            //达到最大记录点击次数,则点击清零
            if (MaxClickOrderCount == ClickOrder.Count)
            {
                ClickOrder = new List<GameObject>();
            }
        }
    }

    public bool IsLegalClick(GameObject go)
    {
        if (MiniGameClickChecks.Count != 0)
        {
            // All stops at the first check that returns false, so later checks are not run for
            // that click.
            return MiniGameClickChecks.All(n => n(go));
        }
        else
        {
            return true;
        }
    }

    public bool IsComplete
    {
        get
        {
            // With no completion checks the game never counts as complete.
            if (MiniGameCompletionChecks.Count != 0)
            {
                //这里的结果会影响三级检查里的值,相当于传递了三级检查的结果
                if (NeedAllComplete == true)
                {
                    // All stops at the first failing check and Any at the first passing one, so
                    // not every check necessarily runs.
                    return MiniGameCompletionChecks.All(n => n(this));
                }
                else
                {
                    return MiniGameCompletionChecks.Any(n => n(this));
                }
            }
            else
            {
                return false;
            }
        }
    }
}
