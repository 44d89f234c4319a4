/*
 * Records a move of a run of actions within one table so that it can be undone and redone. Undo
 * and Restore both navigate to the table of the first action and then ask the work area to move
 * the same list. Undo moves it to the recorded original index and Restore to the target index.
 */
using System.Collections.Generic;

internal sealed class MoveActionsToIndexCommand : WorkAreaAction
{
	private readonly List<Morph.CSContracts.Actions.ActionBase> actions;

	private readonly int originalIndex;

	private readonly int targetIndex;

	public override string Description
	{
		get
		{
			// Several actions are described by their count, while a single action is described by
			// its display name and location.
			if (actions.Count != 1)
			{
				return ResourceStrings.ResolveString(548437612) + actions.Count + ResourceStrings.ResolveString(548437468) + originalIndex + ResourceStrings.ResolveString(548437493) + targetIndex;
			}
			return ResourceStrings.ResolveString(548437507) + actions[0].DisplayNameAndLocation + ResourceStrings.ResolveString(548437473) + originalIndex + ResourceStrings.ResolveString(548437493) + targetIndex;
		}
	}

	public MoveActionsToIndexCommand(List<Morph.CSContracts.Actions.ActionBase> movedActions, int newIndex)
	{
		actions = movedActions;
		// The list must be non-empty. Both indices are looked up in the first action's table when
		// the command is built, so they reflect the order at that moment.
		Morph.CSContracts.Table table = actions[0].Table;
		int num = table.Actions.IndexOf(movedActions[0]);
		int num2 = table.Actions.IndexOf(movedActions[movedActions.Count - 1]);
		// Moving up takes the original index from the last moved action, otherwise from the first.
		// For example, actions at 5..7 moved to 2 record 7, and moved to 10 record 5.
		bool flag = newIndex < num;
		originalIndex = (flag ? num2 : num);
		targetIndex = newIndex;
	}

	public override void Undo()
	{
		WorkAreaAction.GetWorkArea().NavigateToTable(actions[0].Table);
		WorkAreaAction.GetWorkArea().MoveActions(actions, originalIndex);
	}

	public override void Restore()
	{
		WorkAreaAction.GetWorkArea().NavigateToTable(actions[0].Table);
		WorkAreaAction.GetWorkArea().MoveActions(actions, targetIndex);
	}
}
