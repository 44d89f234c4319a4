/*
 * Keeps a shared F# function, built once in the static constructor, that turns an array of action
 * nodes into an F# list of actions, plus a mutable static sequence counter.
 */
using Morph.CSContracts.Filters;
using Morph.CSContracts.Actions;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

internal static class NodeActionFunctions
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly FSharpFunc<ActionNode[], FSharpList<ActionBase>> ActionListFactory;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static int SequenceNumber;

    static NodeActionFunctions()
    {
        FSharpFunc<ActionNode, ActionBase> selector = DependencyAnalysis.NodeActionSelector.NodeActionInstance;
        // Wraps the per-node selector so that callers apply one array-level function.
        ActionListFactory = new DependencyAnalysis.NodeSelectorFunc(selector);
    }
}
