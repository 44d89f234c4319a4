/*
 * Records a split of one table's actions into a derived table as a work area action. Undo
 * navigates to the source table, merges the two tables' actions and makes the action at the stored
 * sort order active. Restore navigates to the source table and runs the split again with the same
 * target action and position.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;

/// <summary>
/// Undoable split of a table's actions into a derived table; Undo undoes the split and Restore
/// applies it again.
/// </summary>
internal sealed class TableActionRunner : WorkAreaAction
{
	private readonly Table _sourceTable;
	private readonly Table _targetTable;
	private readonly DeriveTableAction _targetAction;
	/// <summary>
	/// Used as the index into the source table's Actions after undo, and as the split position on
	/// restore.
	/// </summary>
	private readonly int _targetActionSortOrder;

	public TableActionRunner(Table sourceTable, Table targetTable, DeriveTableAction targetAction, int targetActionSortOrder)
	{
		_sourceTable = sourceTable;
		_targetTable = targetTable;
		_targetAction = targetAction;
		_targetActionSortOrder = targetActionSortOrder;
	}

	#region Overrides of WorkAreaAction

	public override void Undo()
	{
		GetWorkArea().NavigateToTable(_sourceTable, null);
		GetWorkArea().MergeActions(_sourceTable, _targetTable);
		// The false argument is passed through to SetActiveAction unchanged.
		GetWorkArea().SelectedTableControl.SetActiveAction(_sourceTable.Actions[_targetActionSortOrder], false);
	}

	public override void Restore()
	{
		GetWorkArea().NavigateToTable(_sourceTable, null);
		GetWorkArea().SplitActions(_sourceTable, _targetTable, _targetAction, _targetActionSortOrder, null, null);
	}

	public override string Description
	{
		get
		{
			// Joins the split resource text, the source table name, the "from" resource text and
			// the target table name in that order.
			return Morph.Properties.Resources.CommandDescription_Action_SplitActions + _sourceTable.Name + Morph.Properties.Resources.CommandDescription_Action_SplitActions_From + _targetTable.Name;
		}
	}

	#endregion
}
