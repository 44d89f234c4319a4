using System;
using System.Collections.Generic;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Lineage = Morph.FSContracts.Lineage;

/// <summary>
/// One table of a column's lineage path (ModelServices.GetLineagePath): the table and its steps
/// on the path, each an action with what it did to the column, in path order.
/// </summary>
public sealed class LineageNode
{
    public LineageNode(Table table, IEnumerable<Tuple<ActionBase, Lineage>> actions)
    {
        Table = table;
        Actions = new List<Tuple<ActionBase, Lineage>>(actions);
    }

    public Table Table { get; }

    public List<Tuple<ActionBase, Lineage>> Actions { get; }
}
