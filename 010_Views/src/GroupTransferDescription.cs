/*
 * Builds readable text for a table's group change from localized pieces, the table name and the
 * group name.
 */
using Morph.CSContracts;

internal sealed class GroupTransferDescription : TableGroupAction
{
	public GroupTransferDescription(Table table, Group previousGroup, Group nextGroup) : base(table, previousGroup, nextGroup)
	{
	}

	public override string Description
	{
		get
		{
			// A null newGroup falls back to the table's current group.
			Group group = newGroup ?? table.Group;
			return ResourceStrings.GetString(548436062) + table.Name + ResourceStrings.GetString(548436040) + group.Name;
		}
	}
}
