/*
 * Describes a command over several actions. When the list does not hold exactly one action, the
 * text combines the count with the first action's table name; with one action it uses that
 * action's display name and table.
 */
using System.Collections.Generic;
using Morph.CSContracts.Actions;

internal sealed class MultiActionDescription : ActionsCommand
{
	public MultiActionDescription(List<ActionBase> actions, int position)
		: base(actions, position)
	{
	}

	public override string Description
	{
		get
		{
			if (this.actions.Count != 1)
			{
				return $"{ResourceStrings.ResolveString(548476413)}{this.actions.Count}{ResourceStrings.ResolveString(548436255)}{this.actions[0].Table.Name}";
			}

			return ResourceStrings.ResolveString(548437892) + this.actions[0].DisplayName + ResourceStrings.ResolveString(548436276) + this.actions[0].Table.Name;
		}
	}
}
