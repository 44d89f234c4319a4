// The names DependencyAnalysis, ModelServices, ModelWalker, ActionColumnBuilder and CSFSharpInterop
// read the navigator's functions by (ActionNavigator is declared in ActionSandboxHelpers.cs.fs.cs):
// each rule stands once. fqx is the previous action (Morph.Engine.Utils.PreviousAction), a column
// name made unique among the fields (SanitizeColumnName), or a chain invalidated; invalidating a
// chain is InvalidateAllActions (sandbox and input actions keep their output), and with its input
// ResetAllBreakpoints (every action, breakpoints reset too).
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
