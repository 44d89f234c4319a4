/*
 * Mutable holder that pairs a table with its list of actions; both are stored as given and can be
 * replaced.
 */
using System.Collections.Generic;
using Morph.CSContracts;
using Morph.CSContracts.Actions;

internal sealed class TableWithActions
{
    public TableWithActions(Table table, List<ActionBase> actions)
    {
        Table = table;
        Actions = actions;
    }

    public Table Table { get; set; }

    public List<ActionBase> Actions { get; set; }
}
