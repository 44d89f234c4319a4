/*
 * A table group action that always reports itself as grouped and whose description reads as
 * summarizing the table.
 */
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.DataDrivers;

internal sealed class TableGroupRelation : TableGroupAction
{
    public TableGroupRelation(Table investigatedTable, Group summarizedGroup, Group minorGroup)
        : base (investigatedTable, summarizedGroup, minorGroup)
    {
    }

    public override string Description
    {
        get
        {
            // Without a new group, the text ends at the table name; otherwise a resolved separator
            // string and the new group's name follow.
            if (newGroup != null)
            {
                return Strings.Action_Summarize + table.Name + ResourceStrings.ResolveString(548436070) + newGroup.Name;
            }
            else
            {
                return Strings.Action_Summarize + table.Name;
            }
        }            
    }

    public override bool IsGrouped() => true;
}
