// The constructor and the members of ExecutionStep (declared in
// Morph_12b3f24ecd9c5ee6b2aec7ae88817fff.cs) that its callers use: ActionGraphBuilder builds a step
// per shared node with depth 0 and raises Depth along the graph; ActionRunner groups the steps by
// that depth (OutputIndex) and runs the groups in ascending order.
using Microsoft.FSharp.Collections;
using Morph.CSContracts.Actions;

internal sealed partial class ExecutionStep
{
    internal ExecutionStep(ActionBase action, FSharpList<ActionItem> children, int priority)
    {
        Action = action;
        Children = children;
        Priority = priority;
    }

    internal FSharpList<ActionItem> Inputs => Children;

    internal FSharpList<ActionItem> Dependencies => Children;

    internal int Depth
    {
        get { return Priority; }
        set { Priority = value; }
    }

    internal int OutputIndex => Priority;
}

internal sealed partial class ExecutionStep
{
    /// <summary>
    /// A shared step whose run did not leave a valid output drops its action's output; its run
    /// errors stay for the session's end state.
    /// </summary>
    internal void Invalidate()
    {
        Action.FirstOutput.Dataset = null;
    }
}
