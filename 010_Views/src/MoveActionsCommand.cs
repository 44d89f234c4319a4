/*
 * An undoable command that moves a list of actions: Undo goes to the first action's table and
 * moves them left, Restore moves them right, and Description depends on how many actions there
 * are.
 */
using System.Collections.Generic;
using Morph.CSContracts.Actions;

internal sealed class MoveActionsCommand (List<ActionBase> input) : WorkAreaAction
{
    public override void Undo () {
        // The list must hold at least one action, since both commands and Description read
        // input[0].
        GetWorkArea().NavigateToTable(input[0].Table, null);
        GetWorkArea().MoveLeftActions(input);
    }

    public override void Restore () {
        GetWorkArea().NavigateToTable(input[0].Table, null);
        GetWorkArea().MoveRightActions(input);
    }

    public override string Description => input.Count == 1
        ? ResourceStrings.ResolveString(548437230) + input[0].DisplayNameAndLocation + ResourceStrings.ResolveString(548437838) + input[0].Table.Name
        : ResourceStrings.ResolveString(548437184) + input.Count + ResourceStrings.ResolveString(548437434) + input[0].Table.Name;
}
