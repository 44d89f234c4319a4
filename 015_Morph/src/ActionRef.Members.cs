// The constructor of ActionRef (ActionRef.cs) and the names ActionGraphBuilder and DependencyAnalysis read its step by.
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;

internal sealed partial class ActionRef
{
    internal ActionRef(FSharpList<ActionBase> actions, FSharpOption<ExecutionStep> optionalAction)
    {
        Actions = actions;
        OptionalAction = optionalAction;
    }

    internal FSharpOption<ExecutionStep> Step => OptionalAction;

    internal FSharpOption<ExecutionStep> Target => OptionalAction;
}

internal sealed partial class ActionRef
{
    /// <summary>
    /// A chain that did not finish valid drops the outputs of its actions; their run errors stay
    /// for the session's end state (MetaDataset.Invalidate, as ActionRunner drops a cached output).
    /// </summary>
    internal void Invalidate()
    {
        foreach (ActionBase action in Actions)
        {
            action.FirstOutput.Dataset = null;
        }
    }
}
