using Morph.CSContracts;
using Morph.CSContracts.Actions;
using System.Collections.Generic;

/// <summary>
/// Undoable command whose Undo expands the table's group back into the listed actions and whose
/// Restore collapses them again at insertIndex.
/// </summary>
internal sealed class ActionGroupCollapseExpandCommand : WorkAreaAction
{
	private readonly Table table;

	private readonly List<ActionBase> actions;

	private readonly int insertIndex;

	public ActionGroupCollapseExpandCommand(Table table, List<ActionBase> actions, int insertIndex)
	{
		this.table = table;
		this.actions = actions;
		this.insertIndex = insertIndex;
	}

	public override void Undo()
	{
		GetWorkArea().ExpandSandbox(table, actions);
		// Both directions re-select the workspace of table.Group so the user sees the affected
		// group after undo or redo.
		GetWorkArea().SelectedWorkspace = GetWorkArea().FindWorkspaceByGroup(table.Group);
	}

	public override void Restore()
	{
		GetWorkArea().CollapseSandbox(table, insertIndex, true);
		GetWorkArea().SelectedWorkspace = GetWorkArea().FindWorkspaceByGroup(table.Group);
	}

	public override string Description => "ActionGroupCollapseExpandCommand" + table.Name;
}
