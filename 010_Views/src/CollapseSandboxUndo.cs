using System.Collections.Generic;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;

/// <summary>
/// Undoable collapse of a sandbox table (WorkAreaControl.CollapseSelectedSandbox): the actions 1 to index that the
/// collapse took out of the table, in table order.
/// </summary>
internal sealed class CollapseSandboxUndo : WorkAreaAction
{
    private readonly Table table;
    private readonly List<ActionBase> actions;
    private readonly int index;

    public CollapseSandboxUndo(Table table, List<ActionBase> actions, int index)
    {
        this.table = table;
        this.actions = actions;
        this.index = index;
    }

    /// <summary>
    /// Undo puts the collapsed actions back behind the sandbox action (ExpandSandbox, the inverse of CollapseSandbox).
    /// </summary>
    public override void Remove2()
    {
        GetWorkArea().ExpandSandbox(table, actions);
    }

    /// <summary>
    /// Redo collapses the sandbox again at the same index.
    /// </summary>
    public override void Restore()
    {
        GetWorkArea().CollapseSandbox(table, index, false);
    }

    public override string Description
    {
        get { return "Collapse sandbox of table '" + ContractsUtil.TableName(table.Name) + "'"; }
    }
}
