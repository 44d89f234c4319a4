using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;

/// <summary>
/// One action of the dependency walk (DependencyAnalysis.BuildNodeChain). The walk goes from the
/// last action of each table back to its sources; each node keeps the nodes it was reached from,
/// that is the actions that read its output (Parents, which ActionGraphBuilder follows as the
/// node's Inputs when it turns the nodes into execution items). A node read by more than one
/// action, or an enabled two-input action, is a branch (shared) and becomes one ExecutionStep;
/// BuiltStep holds that step once it is built.
/// </summary>
[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
internal sealed class ActionNode
{
    internal ActionBase Action;
    internal FSharpList<ActionNode> ParentNodes;
    internal bool IsBranch;
    internal bool Visited;
    internal FSharpOption<ExecutionStep> BuiltStep;

    internal ActionNode(ActionBase action, FSharpList<ActionNode> parentNodes, bool isBranch, bool visited, FSharpOption<ExecutionStep> builtStep)
    {
        Action = action;
        ParentNodes = parentNodes;
        IsBranch = isBranch;
        Visited = visited;
        BuiltStep = builtStep;
    }

    internal FSharpList<ActionNode> Parents => ParentNodes;

    internal FSharpList<ActionNode> Inputs => ParentNodes;

    internal bool IsShared => IsBranch;

    /// <summary>
    /// None (null) until ActionGraphBuilder.BuildNode has built the node's step.
    /// </summary>
    internal bool IsBuilt => BuiltStep != null;

    internal FSharpOption<ExecutionStep> Step => BuiltStep;
}
