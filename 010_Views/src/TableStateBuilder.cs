/*
 * Pairs tables with pending actions: for a module, each run-sequence table not fully calculated,
 * with its uncalculated actions; for one action, the tables of the actions run up to it.
 */
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Engine;

internal sealed class TableStateBuilder
{
    private List<TableWithActions> tableStates = new List<TableWithActions>();

    public TableStateBuilder(Module module)
    {
        foreach (Table table in ModelServices.RunSequence(module).Where(t => !t.AllActionsCalculated))
        {
            TableStates.Add(new TableWithActions(table, table.UncalculatedActions.ToList()));
        }
    }

    public TableStateBuilder(ActionBase action)
    {
        foreach (IGrouping<Table, ActionBase> group in ModelServices.RunUpToActionList(action).GroupBy(a => a.Table).OrderBy(g => g.Key.Name))
        {
            // Tables sort by name, and each table's actions keep their order in its own Actions
            // list.
            TableStates.Add(new TableWithActions(group.Key, group.OrderBy(a => group.Key.Actions.IndexOf(a)).ToList()));
        }
    }

    public List<TableWithActions> TableStates
    {
        get
        {
            return tableStates;
        }
        private set
        {
            tableStates = value;
        }
    }
}
