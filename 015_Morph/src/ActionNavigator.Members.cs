// The two names ActionRunner, DependencyAnalysis and Renmerix.Engine read the previous action by
// (ActionNavigator is declared in ActionNavigator.cs): the rule stands once, in
// Morph.Engine.Utils.PreviousAction.
using Morph.CSContracts.Actions;

internal static partial class ActionNavigator
{
    internal static ActionBase GetPreviousAction(ActionBase action)
    {
        return Morph.Engine.Utils.PreviousAction(action);
    }

    internal static ActionBase PreviousAction(ActionBase action)
    {
        return Morph.Engine.Utils.PreviousAction(action);
    }
}
