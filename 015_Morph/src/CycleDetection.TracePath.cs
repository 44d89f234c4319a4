using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Morph.CSContracts.Actions;

internal static partial class CycleDetection
{
    /// <summary>
    /// The steps of a cycle found by VisitForCycle: from the action that reached the closing child back
    /// through the parent links to that child, each step put before the path found so far.
    /// </summary>
    internal static FSharpList<ActionBase> TracePath(Dictionary<ActionBase, ActionBase> parents, ActionBase target, ActionBase current, FSharpList<ActionBase> path)
    {
        while (!ReferenceEquals(current, target))
        {
            path = FSharpList<ActionBase>.Cons(current, path);
            if (!parents.TryGetValue(current, out ActionBase parent))
            {
                break;
            }
            current = parent;
        }
        return path;
    }
}
