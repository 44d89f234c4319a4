using Morph.CSContracts.Actions;
using System.Collections.Generic;

/// <summary>
/// An undoable step that moves several actions of one table together. Undo moves them right, and
/// Restore moves them back left.
/// </summary>
internal sealed class MultiActionItem : WorkAreaAction
{
    private readonly List<ActionBase> _actions;

    public MultiActionItem(List<ActionBase> actions)
    {
        _actions = actions;
    }

    public override void Undo()
    {
        // The list must not be empty, and the first action's table is used for all of them.
        WorkAreaAction.GetWorkArea().NavigateToTable(_actions[0].Table, null);
        WorkAreaAction.GetWorkArea().MoveRightActions(_actions);
    }

    public override void Restore()
    {
        WorkAreaAction.GetWorkArea().NavigateToTable(_actions[0].Table, null);
        WorkAreaAction.GetWorkArea().MoveLeftActions(_actions);
    }

    public override string Description
    {
        get
        {
            // A count other than 1 gives the plural text. An empty list still throws when it reads
            // _actions[0].
            if (_actions.Count != 1)
            {
                return $"{ResourceStrings.GetString(548437387)}{_actions.Count}{ResourceStrings.GetString(548437434)}{_actions[0].Table.Name}";
            }

            return ResourceStrings.GetString(548437409) + _actions[0].DisplayNameAndLocation + ResourceStrings.GetString(548437838) + _actions[0].Table.Name;
        }
    }
}
