/*
 * Runs one mini-game on the Unity stand-in (stubs/UnityEngine). The program plays the engine's
 * part, building the scene as loading it would and sending clicks as the event system does, and
 * the game's part, its puzzle rules as the small subclasses at the end; it prints what each job
 * did.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The scene, built inactive, filled in and then activated.
var manager = Make("GameSceneManager", true).AddComponent<gameSceneManager>();
// Click waits on this image's raycastTarget, so it has to be the same object the controller is
// given as its ReturnButton below.
var returnImage = Make("ReturnButton", true).AddComponent<Image>();
var hint = Make("Hint", true);
// Reward starts inactive and Hint active; on completion the puzzle's activation swaps the two,
// which step 5 prints.
var reward = Make("Reward", false);
var lid = Make("Lid", true);
// Lock is the only child of Lid that the puzzle's DestroyNames matches, because no object is named
// Chain; step 5 shows Lock gone.
Make("Lock", true).transform.SetParent(lid.transform);
// Button builds this inactive, so ExecuteEvents.Execute would reach no handler on it; it is only
// the target handed to MiniGameCompleteClickButton.
var next = Button("Next");

// Room and its Door start inactive; Room's controller completes only through PuzzleSolved, and its
// activation then shows Door.
var room = Make("Room", false);
var door = Make("Door", false);
door.transform.SetParent(room.transform);
var roomController = room.AddComponent<MiniGameController>();
room.AddComponent<MiniGameCompleteSetActivation>().ActiveGO = new[] { door };

var puzzle = Make("Puzzle", false);
var nodes = new[] { "A", "B", "C" }.Select(name => Make(name, true)).ToArray();
var controller = puzzle.AddComponent<MiniGameController>();
controller.Nodes = nodes;
// Clicking C also clicks B as its group, which step 5 relies on to finish a swap pair.
controller.clickGroup = new[] { new MiniGameController.ClickGroup { ClickGO = nodes[2], GroupGOs = new[] { nodes[1] } } };
// PauseOnComplete drops the click on A made after completion, so the states printed last equal
// those at completion.
controller.PauseOnComplete = true;
controller.NeedAllComplete = true;
controller.RecordClickOrder = true;
// As the tests expect, the click order is emptied when it reaches two entries; with a maximum of
// zero it would keep every click.
controller.MaxClickOrderCount = 2;
// ReturnButton and ParentControllers are filled by name through Engine.Set, as loading a scene
// would, rather than by assignment.
Engine.Set(controller, "ReturnButton", returnImage.gameObject);
Engine.Set(controller, "ParentControllers", new[] { roomController });
// Room's only completion check reads the puzzle's IsComplete, so listing Room as the puzzle's
// parent lets the puzzle's completion complete Room too.
room.AddComponent<PuzzleSolved>().puzzle = controller;
// One state per node, taken by index: A=0, B=1, C=2; an array shorter than Nodes would make
// MiniGameNodeStateSetUp.SetUp throw.
puzzle.AddComponent<MiniGameNodeStateSetUp>().NodeStates = new[] { 0, 1, 2 };
puzzle.AddComponent<ShowState>();
puzzle.AddComponent<MiniGameSwapClick>();
puzzle.AddComponent<SwapStates>();
// Only a selection named Key lets a click through, so step 2's first two clicks, with nothing and
// then Stone selected, are dropped.
puzzle.AddComponent<MiniGameSelectedItemClickCheck>().ItemNames = new[] { "Key" };
puzzle.AddComponent<InOrder>();
var save = puzzle.AddComponent<MemorySave>();
save.LevelInGame = 1;
save.SceneInLevel = 2;
save.Key = "Puzzle";
var activation = puzzle.AddComponent<MiniGameCompleteSetActivation>();
activation.ActiveGO = new[] { reward };
activation.InactiveGO = new[] { hint };
var destroy = puzzle.AddComponent<MiniGameCompleteDestroyChild>();
destroy.DestroyChildGOs = new[] { lid };
destroy.DestroyNames = new[] { "Lock", "Chain" };
var clickNext = puzzle.AddComponent<MiniGameCompleteClickButton>();
Engine.Set(clickNext, "clickDelay", 50);
Engine.Set(clickNext, "clickButton", next);
// As the tests expect, both print only in step 8; the OnEnable setup does not show for the first
// activation below.
puzzle.AddComponent<Report>().SetUpType = MiniGameSetUp.Type.OnDisable;
puzzle.AddComponent<Report>().SetUpType = MiniGameSetUp.Type.OnEnable;
// Activation runs Awake and OnEnable for every behaviour added while the object was inactive,
// since AddComponent on an inactive object runs neither.
room.SetActive(true);
puzzle.SetActive(true);

Console.WriteLine("1. Start: node states, then the load");
// Start runs here: setup gives A=0 B=1 C=2, then MemorySave.Load replaces A with the saved 3, so
// the line below prints A=3 B=1 C=2.
Engine.Frame();
Console.WriteLine($"  states: {States()}");

Console.WriteLine("2. Click rule: a click is let through, and saved, only with a Key selected");
Click(nodes[1]);
manager.selectOBJ = Make("Stone", true);
Click(nodes[1]);
manager.selectOBJ = Make("Key", true);
// With Key selected this click passes; MiniGameSwapClick remembers B as the first of a pair and B
// is saved as 1.
Click(nodes[1]);

Console.WriteLine("3. Swap: the click on B, then one on A");
// Second of the pair: SwapStates swaps B and A, turning A=3 B=1 C=2 into A=1 B=3 C=2, which is not
// yet in order.
Click(nodes[0]);
Console.WriteLine($"  states: {States()}");
Console.WriteLine($"4. Click order after two clicks (MaxClickOrderCount 2): {controller.ClickOrder.Count} entries");

Console.WriteLine("5. Completion: C, whose group clicks B too");
// If C is handled before its group, C starts a new pair and B completes it: C and B swap, giving
// A=1 B=2 C=3, which InOrder accepts.
Click(nodes[2]);
Console.WriteLine($"  states: {States()}; complete: {controller.IsComplete}");
// The bool cast uses Object's conversion, false for null; Find gives null once Lock is destroyed,
// because Destroy detaches it from Lid.
Console.WriteLine($"  Reward active: {reward.activeSelf}, Hint active: {hint.activeSelf}, Lid has Lock: {(bool)lid.transform.Find("Lock")}");
Console.WriteLine($"  parent Room completed too, Door active: {door.activeSelf}");
Click(nodes[0]);
Console.WriteLine($"  a click after PauseOnComplete: states {States()}");

Console.WriteLine("6. AutoClick: through Close, then through fireOnEnable");
var dialog = Make("Dialog", true).AddComponent<AutoClick>();
Engine.Set(dialog, "clickButton", Button("OK"));
// The button click lands after Close returns, so the program sleeps to let the OK line print
// before going on.
dialog.Close();
Thread.Sleep(100);
var popup = Make("Popup", false);
var autoClick = popup.AddComponent<AutoClick>();
Engine.Set(autoClick, "clickButton", Button("Continue"));
// Set before activation, since the click on enable happens when activation runs OnEnable.
Engine.Set(autoClick, "fireOnEnable", true);
popup.SetActive(true);
Thread.Sleep(100);

Console.WriteLine("7. AutoSetKeys under Room, in one frame");
var chest = Make("Chest", true);
var drawer = Make("Drawer", false);
chest.transform.SetParent(room.transform);
drawer.transform.SetParent(room.transform);
// Drawer is inactive yet still gets a key; DefaultValue records whether each object is active.
var guizis = new[] { chest.AddComponent<baseGuizi>(), drawer.AddComponent<baseGuizi>() };
room.AddComponent<AutoSetKeys>().LevelInGame = 1;
// AutoSetKeys does its work in Start on this frame; by the tests' pattern Chest gets g1_Room_1
// with default True and Drawer g1_Room_2 with False. Behaviours already started do not run Start
// again.
Engine.Frame();
foreach (var guizi in guizis)
{
    Console.WriteLine($"  {guizi.name}: key {guizi.saveOpenInfoKey}, default {guizi.DefaultValue}");
}

Console.WriteLine("8. Deactivate and activate the puzzle");
// Deactivation runs the OnDisable setup and activation the OnEnable one, each printing through
// Report.
puzzle.SetActive(false);
puzzle.SetActive(true);

// Reads states that setup, load and swaps fill in; called before the first frame it would throw
// KeyNotFoundException.
string States() => string.Join(" ", nodes.Select(node => $"{node.name}={Game.States[node]}"));

// Sends a click as the event system does, then waits until the controller has finished it.
void Click(GameObject node)
{
    Console.WriteLine($"  click {node.name}");
    ExecuteEvents.Execute(node, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
    // With no timeout this waits forever if the image never becomes targetable; a dropped click
    // leaves it targetable, so the wait returns at once.
    SpinWait.SpinUntil(() => returnImage.raycastTarget);
}

static GameObject Make(string name, bool active)
{
    // A new GameObject starts active, so SetActive(false) here runs before any behaviour exists
    // and disables nothing.
    var go = new GameObject(name);
    go.SetActive(active);
    return go;
}

static GameObject Button(string name)
{
    var entry = new EventTrigger.Entry { eventID = EventTriggerType.PointerClick };
    entry.callback.AddListener(e => Console.WriteLine($"  {name} button clicked"));
    var button = Make(name, false);
    button.AddComponent<EventTrigger>().triggers.Add(entry);
    return button;
}

// The game's own rules.
static class Game
{
    /// <summary>
    /// Keyed by node; ShowState fills it at setup, and MemorySave.Load and SwapStates change it.
    /// </summary>
    public static readonly Dictionary<GameObject, int> States = new Dictionary<GameObject, int>();
    // What an earlier visit saved.
    public static readonly Dictionary<string, int> Saved = new Dictionary<string, int> { ["1_2_Puzzle_A"] = 3 };
}

class ShowState : MiniGameSetUpNodeState
{
    public override void StateSetUp(GameObject go, int state)
    {
        Game.States[go] = state;
        Console.WriteLine($"  setup {go.name} = {state}");
    }
}

class SwapStates : MiniGameSwapBehavior
{
    public override async Task Swap(GameObject go1, GameObject go2)
    {
        // The delay makes the swap finish later, which is why MiniGameSwapClick awaits every
        // handler before forgetting the first node.
        await Task.Delay(10);
        (Game.States[go1], Game.States[go2]) = (Game.States[go2], Game.States[go1]);
        Console.WriteLine($"  swapped {go1.name} and {go2.name}");
    }
}

class InOrder : MiniGameCompletionCheck
{
    public override bool Check(MiniGameController controller)
    {
        var states = controller.Nodes.Select(node => Game.States[node]).ToArray();
        // True when the states never decrease: 1 2 3 passes, 1 3 2 fails, and an empty Nodes array
        // passes.
        return states.SequenceEqual(states.OrderBy(state => state));
    }
}

class PuzzleSolved : MiniGameCompletionCheck
{
    public MiniGameController puzzle;

    /// <summary>
    /// Room's completion follows the puzzle's; if puzzle is left unset, Check throws
    /// NullReferenceException.
    /// </summary>
    public override bool Check(MiniGameController controller) => puzzle.IsComplete;
}

class MemorySave : MiniGameSQLOperation
{
    /// <summary>
    /// For node A with level 1, scene 2 and key Puzzle this gives 1_2_Puzzle_A.
    /// </summary>
    string KeyOf(GameObject go) => $"{LevelInGame}_{SceneInLevel}_{Key}_{go.name}";

    public override void Load()
    {
        // Nodes without a saved entry keep the state their setup gave them.
        foreach (var node in controller.Nodes.Where(node => Game.Saved.ContainsKey(KeyOf(node))))
        {
            Game.States[node] = Game.Saved[KeyOf(node)];
            Console.WriteLine($"  loaded {KeyOf(node)} = {Game.States[node]}");
        }
    }

    public override void Save(GameObject go)
    {
        // Overwrites any earlier value; a node with no state yet would throw KeyNotFoundException.
        Game.Saved[KeyOf(go)] = Game.States[go];
        Console.WriteLine($"  saved {KeyOf(go)} = {Game.States[go]}");
    }
}

class Report : MiniGameSetUp
{
    public override void SetUp() => Console.WriteLine($"  {SetUpType} setup ran");
}
