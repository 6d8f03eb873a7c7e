/*
 * Click behaviour that pairs clicks: the first click is remembered, and the next one runs every
 * SwapBehavior handler with the first and the second node, waits for all of them, then forgets
 * the first node.
 */
using System;
using UnityEngine;
using System.Threading.Tasks;
using System.Collections.Generic;

public class MiniGameSwapClick : MiniGameNodeClick
{
    public event Func<GameObject, GameObject, Task> SwapBehavior;

    GameObject firstGO;

    public override async Task NodeClick(GameObject clickedGO)
    {
        if (firstGO == null)
        {
            firstGO = clickedGO;
            return;
        }

        var ToDos = new List<Task>();
        if (SwapBehavior != null)
        {
            // As the controller does, each handler is called on its own so all can be awaited.
            foreach (Func<GameObject, GameObject, Task> swap in SwapBehavior.GetInvocationList())
            {
                ToDos.Add(swap(firstGO, clickedGO));
            }
        }
        await Task.WhenAll(ToDos);

        firstGO = null;
    }
}
