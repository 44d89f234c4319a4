/*
 * Undoable move of a list of actions from one table to another at a given index; both directions
 * first navigate to toTable and then pass the move to the work area.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using System.Collections.Generic;

internal sealed class ActionMoveCommand : WorkAreaAction
{
	private readonly List<ActionBase> actions;

	private readonly Table fromTable;

	private readonly Table toTable;

	private readonly int insertIndex;

	public ActionMoveCommand(List<ActionBase> actions, Table fromTable, Table toTable, int insertIndex)
	{
		this.actions = actions;
		this.fromTable = fromTable;
		this.toTable = toTable;
		this.insertIndex = insertIndex;
	}

	public override void Undo()
	{
		GetWorkArea().NavigateToTable(toTable, null);
		GetWorkArea().RemoveTable(fromTable);
		// The moved actions are taken out of fromTable's list before AddActions puts them into
		// toTable at insertIndex.
		foreach (ActionBase action in actions)
		{
			fromTable.Actions.Remove(action);
		}
		GetWorkArea().AddActions(toTable, actions, insertIndex, true, false);
	}

	public override void Restore()
	{
		GetWorkArea().NavigateToTable(toTable, null);
		GetWorkArea().MoveOutActions(actions, fromTable);
	}

	public override string Description
	{
		get
		{
			// A single action is named by its DisplayName, while several are given only as a
			// count.
			if (actions.Count == 1)
			{
				return "ActionMoveCommand1" + actions[0].DisplayName + "ActionMoveCommand2" + toTable.Name + "ActionMoveCommand3" + fromTable.Name;
			}
			return "ActionMoveCommand4" + actions.Count + "ActionMoveCommand5" + toTable.Name + "ActionMoveCommand3" + fromTable.Name;
		}
	}
}
