/*
 * Describes a table's actions in one sentence: with exactly one action it names the source action
 * and the table, otherwise the action count and the table name.
 */
using Morph.CSContracts;

internal sealed class TableActionDescriptor : TableGroupAction
{
    public TableActionDescriptor(Table table) : base(table)
    {
    }

    public override string Description
    {
        get
        {
            // A count of zero also takes this branch.
            if (table.Actions.Count != 1)
            {
                return $"{ResourceStrings.ResolveString(548437124)}{table.Actions.Count}{ResourceStrings.ResolveString(548437175)}{table.Name}{ResourceStrings.ResolveString(548617795)}";
            }

            return $"{ResourceStrings.ResolveString(548437082)}{table.SourceAction.DisplayName}{ResourceStrings.ResolveString(548437062)}{table.Name}{ResourceStrings.ResolveString(548617795)}";
        }
    }
}
