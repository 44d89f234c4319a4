// The names DependencyAnalysis, ModelServices, ModelWalker, ActionColumnBuilder and CSFSharpInterop
// read the navigator's functions by (the ActionNavigator module stands in ActionNavigator.cs): each
// rule stands once. fqx is the previous action (Morph.Engine.Utils.PreviousAction), a column name made
// unique among the fields (SanitizeColumnName), or a chain invalidated. Invalidating a chain is
// InvalidateAllActions (sandbox and input actions keep their output; ModelServices.InvalidateAllActions
// calls it so); with its input it is ResetAllBreakpoints (its closure invalidates every action,
// input actions too).
// MarkActions and RecordActions: nothing tells what they do. Their only callers are
// DependencyAnalysis.MarkPathActions and RecordPathActions, which nothing calls; they stand in
// DependencyAnalysis.cs, whose BuildModelNodes and FindActionPath the run session needs (ModelServices,
// ModelWalker, NodeActionFunctions), so the file can't stay out. They take the path's actions as the
// two invalidations above do, in the order the navigator module declares them: a guess, not known.
using System.Collections.Generic;
using Morph.CSContracts.Actions;

internal static partial class ActionNavigator
{
    internal static ActionBase fqx(ActionBase action)
    {
        return Morph.Engine.Utils.PreviousAction(action);
    }

    internal static string fqx(string name, Morph.FSContracts.Field[] fields)
    {
        return SanitizeColumnName(name, fields);
    }

    internal static void fqx(IEnumerable<ActionBase> actions)
    {
        InvalidateAllActions(actions);
    }

    internal static void InvalidateActionsChained(IEnumerable<ActionBase> actions)
    {
        InvalidateAllActions(actions);
    }

    internal static void MarkActions(IEnumerable<ActionBase> actions)
    {
        InvalidateAllActions(actions);
    }

    internal static void InvalidateActionsChainedIncludingInput(IEnumerable<ActionBase> actions)
    {
        ResetAllBreakpoints(actions);
    }

    internal static void RecordActions(IEnumerable<ActionBase> actions)
    {
        ResetAllBreakpoints(actions);
    }
}
