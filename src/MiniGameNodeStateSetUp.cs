/*
 * Setup step that gives each node its state: SetUp raises SetUpNodeState once for each of the
 * controller's Nodes with the state at the same index in NodeStates.
 */
using System;
using UnityEngine;

public class MiniGameNodeStateSetUp : MiniGameSetUp
{
    public int[] NodeStates;

    public event Action<GameObject, int> SetUpNodeState;

    public override void SetUp()
    {
        for (int i = 0; i < controller.Nodes.Length; i++)
        {
            SetUpNodeState?.Invoke(controller.Nodes[i], NodeStates[i]);
        }
    }
}
