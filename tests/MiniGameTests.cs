/*
 * Each test builds a scene on the Unity stand-in, as the example does: an inactive Game object with
 * a MiniGameController over three nodes, the components under test, then activation. The
 * subclasses at the end stand where the game's own rules would and write to Log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// xUnit creates a new instance for each test, so the constructor gives every test its own scene;
/// Log is static and shared, hence the Clear.
/// </summary>
public class MiniGameTests : IDisposable
{
    /// <summary>
    /// Destroy marks these objects, which makes them inactive in hierarchy, so Engine.Frame, which
    /// scans every object ever made, skips them.
    /// </summary>
    readonly List<GameObject> made = new List<GameObject>();
    readonly GameObject game;
    readonly GameObject[] nodes;
    /// <summary>
    /// Given to the controller as its ReturnButton; Click and Frame wait until its raycastTarget is
    /// true again.
    /// </summary>
    readonly Image lockImage;
    readonly MiniGameController controller;

    public MiniGameTests()
    {
        Log.Clear();
        // Game starts inactive, so components added before a test activates it get no Awake or
        // OnEnable until then.
        game = Make("Game", false);
        nodes = new[] { Make("A"), Make("B"), Make("C") };
        lockImage = Make("Return").AddComponent<Image>();
        controller = game.AddComponent<MiniGameController>();
        controller.Nodes = nodes;
        Engine.Set(controller, "ReturnButton", lockImage.gameObject);
    }

    // Later frames must not run this test's objects.
    public void Dispose() => made.ForEach(UnityEngine.Object.Destroy);

    GameObject Make(string name, bool active = true)
    {
        var go = new GameObject(name);
        go.SetActive(active);
        made.Add(go);
        return go;
    }

    /// <summary>
    /// The button is inactive, so ExecuteEvents.Execute reaches nothing on it; its listener logs
    /// its name when something clicks it.
    /// </summary>
    GameObject Button(string name)
    {
        var entry = new EventTrigger.Entry { eventID = EventTriggerType.PointerClick };
        entry.callback.AddListener(e => Log.Add(name));
        var button = Make(name, false);
        button.AddComponent<EventTrigger>().triggers.Add(entry);
        return button;
    }

    /// <summary>
    /// Sends without waiting, for tests that need a click still running when the next one arrives.
    /// </summary>
    static void Send(GameObject node) =>
        ExecuteEvents.Execute(node, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);

    // Clicks as the event system does and waits until the controller has finished the click.
    void Click(GameObject node)
    {
        Send(node);
        // The five-second limit turns a click that never finishes into a failed assertion instead
        // of a hang.
        Assert.True(SpinWait.SpinUntil(() => lockImage.raycastTarget, 5000));
    }

    // Runs one frame and waits until the controller has finished that frame's completion check.
    void Frame()
    {
        Engine.Frame();
        Assert.True(SpinWait.SpinUntil(() => lockImage.raycastTarget, 5000));
    }

    /// <summary>
    /// One passing completion check and one click complete the game, because by default any passing
    /// check is enough.
    /// </summary>
    void Complete()
    {
        game.AddComponent<Done>().Result = true;
        game.SetActive(true);
        Click(nodes[0]);
    }

    [Fact]
    public void NodeClickRunsBehavioursOnNodeAndGroupAndSavesEachAfterThem()
    {
        controller.clickGroup = new[] { new MiniGameController.ClickGroup { ClickGO = nodes[0], GroupGOs = new[] { nodes[1] } } };
        game.AddComponent<SlowClick>();
        game.AddComponent<Store>();
        game.SetActive(true);
        Click(nodes[0]);
        var log = Log.Lines().ToList();
        // Six lines: click A, click B, done A, done B, save A, save B. B's click starts before A's
        // finishes, and each save follows its own node's behaviour.
        Assert.Equal(6, log.Count);
        Assert.True(log.IndexOf("click B") < log.IndexOf("done A"));
        Assert.True(log.IndexOf("done A") < log.IndexOf("save A"));
        Assert.True(log.IndexOf("done B") < log.IndexOf("save B"));
    }

    [Fact]
    public void EveryClickCheckMustPass()
    {
        game.AddComponent<Rule>();
        var second = game.AddComponent<Rule>();
        game.AddComponent<Store>();
        game.SetActive(true);
        // The second rule fails the click on A, so nothing is saved; once it passes, B is the only
        // save.
        second.Result = false;
        Click(nodes[0]);
        second.Result = true;
        Click(nodes[1]);
        Assert.Equal(new[] { "save B" }, Log.Lines());
    }

    [Fact]
    public void SelectedItemCheckLetsThroughOnlyAListedSelection()
    {
        var manager = Make("Manager").AddComponent<gameSceneManager>();
        game.AddComponent<MiniGameSelectedItemClickCheck>().ItemNames = new[] { "Key" };
        game.AddComponent<Store>();
        game.SetActive(true);
        // No selection, then Stone, then Key: only the click on C passes and is saved.
        Click(nodes[0]);
        manager.selectOBJ = Make("Stone");
        Click(nodes[1]);
        manager.selectOBJ = Make("Key");
        Click(nodes[2]);
        Assert.Equal(new[] { "save C" }, Log.Lines());
    }

    [Fact]
    public void CompletionRunsTheActionsAndRechecksTheParentController()
    {
        var parentGO = Make("Parent", false);
        parentGO.AddComponent<MiniGameController>();
        parentGO.AddComponent<Done>().Result = true;
        parentGO.AddComponent<Finish>();
        parentGO.SetActive(true);
        Engine.Set(controller, "ParentControllers", new[] { parentGO.GetComponent<MiniGameController>() });
        game.AddComponent<Finish>();
        Complete();
        // The parent's Finish logs before the game's own, so the parent is rechecked and completes
        // first.
        Assert.Equal(new[] { "Parent complete", "Game complete" }, Log.Lines());
    }

    [Fact]
    public void NeedAllCompleteChoosesAllOrAnyAndNoCheckNeverCompletes()
    {
        // With no completion check the game is never complete; Done true plus Done false completes
        // under the default any; NeedAllComplete then needs both, so it is false.
        game.SetActive(true);
        Assert.False(controller.IsComplete);
        game.AddComponent<Done>().Result = true;
        game.AddComponent<Done>();
        Assert.True(controller.IsComplete);
        controller.NeedAllComplete = true;
        Assert.False(controller.IsComplete);
    }

    [Fact]
    public void CompletionChecksOnUpdateChecksEveryFrameButAwaitsTheActionsAndStopsWhenPaused()
    {
        controller.CompletionChecksOnUpdate = true;
        var check = game.AddComponent<Done>();
        var clickButton = game.AddComponent<MiniGameCompleteClickButton>();
        Engine.Set(clickButton, "clickDelay", 100);
        Engine.Set(clickButton, "clickButton", Button("Next"));
        game.SetActive(true);
        Frame();
        Assert.Empty(Log.Lines());
        check.Result = true;
        // Two frames with the check passing give one Next: the first frame's actions, with a
        // clickDelay of 100, are still running when the second frame checks.
        Engine.Frame();
        Frame();
        Assert.Equal(new[] { "Next" }, Log.Lines());
        controller.PauseOnComplete = true;
        // After PauseOnComplete the next frame completes once more and then pauses, so two frames
        // add only one Next.
        Frame();
        Frame();
        Assert.Equal(new[] { "Next", "Next" }, Log.Lines());
    }

    [Fact]
    public void ClicksAreDroppedWhileOneRunsAndAfterPauseOnComplete()
    {
        controller.PauseOnComplete = true;
        game.AddComponent<SlowClick>();
        game.AddComponent<Done>().Result = true;
        game.SetActive(true);
        // B's slow click is still running when A is clicked, so A is dropped; B's click completes
        // the game with pause on, so C is dropped too.
        Send(nodes[1]);
        Click(nodes[0]);
        Click(nodes[2]);
        Assert.Equal(new[] { "click B", "done B" }, Log.Lines());
    }

    [Fact]
    public void ClickOrderIsEmptiedAtMaxClickOrderCountButNeverAtZero()
    {
        controller.RecordClickOrder = true;
        controller.MaxClickOrderCount = 2;
        game.SetActive(true);
        Click(nodes[0]);
        Assert.Equal(new[] { nodes[0] }, controller.ClickOrder);
        Click(nodes[1]);
        // The second click reaches the maximum of two and empties the list.
        Assert.Empty(controller.ClickOrder);
        controller.MaxClickOrderCount = 0;
        // With zero as the maximum, all three clicks stay.
        nodes.ToList().ForEach(Click);
        Assert.Equal(nodes, controller.ClickOrder);
    }

    [Fact]
    public void SetUpsRunOnStartBeforeTheLoadAndOnDisableAndOnEnable()
    {
        foreach (var type in new[] { MiniGameSetUp.Type.OnStart, MiniGameSetUp.Type.OnEnable, MiniGameSetUp.Type.OnDisable })
        {
            game.AddComponent<Step>().SetUpType = type;
        }
        game.AddComponent<Store>();
        game.SetActive(true);
        Engine.Frame();
        game.SetActive(false);
        game.SetActive(true);
        // OnStart runs before the load, and the OnEnable step logs only on re-activation, not on
        // the first activation.
        Assert.Equal(new[] { "OnStart", "load", "OnDisable", "OnEnable" }, Log.Lines());
    }

    [Fact]
    public void NodeStateSetUpGivesEachNodeItsState()
    {
        game.AddComponent<MiniGameNodeStateSetUp>().NodeStates = new[] { 3, 1, 2 };
        game.AddComponent<NodeState>();
        game.SetActive(true);
        Engine.Frame();
        // Each node gets the state at its own index.
        Assert.Equal(new[] { "A=3", "B=1", "C=2" }, Log.Lines());
    }

    [Fact]
    public void SwapClickSwapsEveryTwoClicksAndWaitsForAllSwaps()
    {
        game.AddComponent<MiniGameSwapClick>();
        game.AddComponent<Swapper>();
        game.AddComponent<Swapper>();
        game.AddComponent<Store>();
        game.SetActive(true);
        nodes.ToList().ForEach(Click);
        // A is only remembered and then saved; B completes the pair, both Swappers log, and B is
        // saved after them; C starts a new pair.
        Assert.Equal(new[] { "save A", "swap A B", "swap A B", "save B", "save C" }, Log.Lines());
    }

    [Fact]
    public void CompleteSetActivationHidesFirstSoAnObjectInBothListsEndsActive()
    {
        var shown = Make("Shown", false);
        var hidden = Make("Hidden");
        var both = Make("Both", false);
        var activation = game.AddComponent<MiniGameCompleteSetActivation>();
        activation.ActiveGO = new[] { shown, both };
        activation.InactiveGO = new[] { hidden, both };
        Complete();
        // Both ends active, so the inactive list is applied before the active one.
        Assert.True(shown.activeSelf && both.activeSelf);
        Assert.False(hidden.activeSelf);
    }

    [Fact]
    public void CompleteDestroyChildDestroysNamedChildrenAndSkipsOthers()
    {
        var box = Make("Box");
        var lid = Make("Lock");
        lid.transform.SetParent(box.transform);
        var destroy = game.AddComponent<MiniGameCompleteDestroyChild>();
        destroy.DestroyChildGOs = new[] { box };
        destroy.DestroyNames = new[] { "Chain", "Lock" };
        Complete();
        // Lock is destroyed, so it converts to false, and Destroy detached it, so Find gives null;
        // Chain matches nothing and causes no error.
        Assert.False(lid);
        Assert.Null(box.transform.Find("Lock"));
    }

    [Fact]
    public void CompleteClickButtonClicksItsButtonBeforeTheClickEnds()
    {
        var clickButton = game.AddComponent<MiniGameCompleteClickButton>();
        Engine.Set(clickButton, "clickDelay", 20);
        Engine.Set(clickButton, "clickButton", Button("Next"));
        Complete();
        // Checked without waiting, because the click on Next happens before Complete's click ends.
        Assert.Equal(new[] { "Next" }, Log.Lines());
    }

    [Fact]
    public void AutoClickClicksItsButtonThroughCloseAndOnEnable()
    {
        var dialog = Make("Dialog").AddComponent<AutoClick>();
        Engine.Set(dialog, "clickButton", Button("OK"));
        dialog.Close();
        // AutoClick clicks later than Close returns, so the test polls the log.
        Assert.True(SpinWait.SpinUntil(() => Log.Lines().Contains("OK"), 5000));
        var popup = Make("Popup", false);
        var autoClick = popup.AddComponent<AutoClick>();
        Engine.Set(autoClick, "clickButton", Button("Continue"));
        Engine.Set(autoClick, "fireOnEnable", true);
        popup.SetActive(true);
        Assert.True(SpinWait.SpinUntil(() => Log.Lines().Contains("Continue"), 5000));
    }

    [Fact]
    public void AutoSetKeysGivesKeysAndDefaultsInHierarchyOrder()
    {
        var room = Make("Room");
        var chest = Make("Chest");
        var drawer = Make("Drawer", false);
        chest.transform.SetParent(room.transform);
        drawer.transform.SetParent(room.transform);
        room.AddComponent<AutoSetKeys>().LevelInGame = 2;
        var keys = new[] { chest.AddComponent<baseGuizi>(), drawer.AddComponent<baseGuizi>() };
        Engine.Frame();
        // Each key is g, LevelInGame, the parent's name and the 1-based position; the default is
        // whether the object is active, so inactive Drawer gets False.
        Assert.Equal(new[] { "g2_Room_1 True", "g2_Room_2 False" }, keys.Select(k => $"{k.saveOpenInfoKey} {k.DefaultValue}"));
    }

    [Fact]
    public void EachBaseThrowsWhenTheComponentItNeedsIsMissing()
    {
        // AddComponent on an active object runs Awake and OnEnable, where each base is expected to
        // throw a plain Exception whose message is 找不到 followed by what it needs;
        // MonoBehaviour.Call invokes through a delegate, so the exception arrives unwrapped and
        // Assert.Throws matches its exact type.
        void Throws<T>(string missing) where T : Component, new() =>
            Assert.Equal("找不到" + missing, Assert.Throws<Exception>(() => Make("Lone").AddComponent<T>()).Message);
        Throws<Rule>("MiniGameController");
        Throws<Done>("MiniGameController");
        Throws<Finish>("MiniGameController");
        Throws<SlowClick>("MiniGameController");
        Throws<Store>("MiniGameController");
        Throws<Step>("MiniGameController");
        // Node-state and swap handlers need their event sources rather than the controller.
        Throws<NodeState>("MiniGameNodeStateSetUp");
        Throws<Swapper>("MiniGameSwapClick");
    }
}

// What the game's rules did, in order; clicks may finish on other threads.
static class Log
{
    static readonly List<string> lines = new List<string>();

    public static void Add(string line)
    {
        lock (lines) lines.Add(line);
    }

    public static string[] Lines()
    {
        // Returns a copy, so callers can read it while clicks still add lines.
        lock (lines) return lines.ToArray();
    }

    public static void Clear()
    {
        lock (lines) lines.Clear();
    }
}

class Rule : MiniGameClickCheck
{
    /// <summary>
    /// Passes by default.
    /// </summary>
    public bool Result = true;

    public override bool Check(GameObject go) => Result;
}

class Done : MiniGameCompletionCheck
{
    /// <summary>
    /// Fails by default, so an unset Done blocks completion only under NeedAllComplete.
    /// </summary>
    public bool Result;

    public override bool Check(MiniGameController controller) => Result;
}

class Finish : MiniGameCompleteAction
{
    public override Task OnComplete()
    {
        // name is the game object's name, here Parent or Game.
        Log.Add(name + " complete");
        return Task.CompletedTask;
    }
}

class SlowClick : MiniGameNodeClick
{
    public override async Task NodeClick(GameObject clickedGO)
    {
        Log.Add("click " + clickedGO.name);
        // The delay keeps the click running long enough for other clicks to arrive meanwhile.
        await Task.Delay(50);
        Log.Add("done " + clickedGO.name);
    }
}

class Store : MiniGameSQLOperation
{
    public override void Load() => Log.Add("load");

    public override void Save(GameObject go) => Log.Add("save " + go.name);
}

class Step : MiniGameSetUp
{
    public override void SetUp() => Log.Add(SetUpType.ToString());
}

class NodeState : MiniGameSetUpNodeState
{
    public override void StateSetUp(GameObject go, int state) => Log.Add($"{go.name}={state}");
}

class Swapper : MiniGameSwapBehavior
{
    public override async Task Swap(GameObject go1, GameObject go2)
    {
        // Two Swappers on one object each log, so one swap shows twice.
        await Task.Delay(20);
        Log.Add($"swap {go1.name} {go2.name}");
    }
}
