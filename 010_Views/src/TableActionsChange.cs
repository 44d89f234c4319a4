/*
 * Undoable record of one or more actions in a table, kept with the row index at which they were
 * inserted.
 */
using Morph.CSContracts.Actions;
using System.Collections.Generic;

internal sealed class TableActionsChange : WorkAreaAction
{
    private readonly List<ActionBase> _actions;
    private readonly int _insertionRowIndex;

    public TableActionsChange(ActionBase actionBase, int insertionRowIndex)
    {
        _actions = new List<ActionBase>(capacity: 1) { actionBase };
        _insertionRowIndex = insertionRowIndex;
    }

    /// <summary>
    /// Keeps the caller's list itself, not a copy. Every member reads the first action's table, so
    /// the list must not be empty, or indexing it throws ArgumentOutOfRangeException.
    /// </summary>
    public TableActionsChange(List<ActionBase> actionBase, int insertionRowIndex)
    {
        _actions = actionBase;
        _insertionRowIndex = insertionRowIndex;
    }
    public override void Undo()
    {
        GetWorkArea().NavigateToTable(_actions[0].Table, null);
        GetWorkArea().AddActions(_actions[0].Table, _actions, _insertionRowIndex, true, false);
    }

    public override void Restore()
    {
        GetWorkArea().NavigateToTable(_actions[0].Table, null);
        GetWorkArea().RemoveActions(_actions);
    }

    /// <summary>
    /// One action gives "Add action: &lt;name&gt; in &lt;table&gt;", and three actions give "Add 3
    /// actions in &lt;table&gt;".
    /// </summary>
    public override string Description
    {
        get
        {
            if (_actions.Count == 1)
            {
                return "Add action: " + _actions[0].DisplayName +
                " in " + _actions[0].Table.Name;
            }
            else
            {
                return "Add " + _actions.Count + " actions in " + _actions[0].Table.Name;
            }
        }
    }
}
