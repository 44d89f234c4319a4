/*
 * A table with a fixed column count whose rows are added through AddRow. Each overload throws a
 * plain Exception when given more items than columns, and TableRow pads shorter rows with empty
 * paragraphs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.CSContracts.Documentation;

public class Table : SectionItemBase
{
    public const string MsgInvalidNumberOfItems = "Number of items cannot exceed number of columns.";

    public Table(int columnCount)
    {
        ColumnCount = columnCount;
        Rows = new List<TableRow>();
    }

    public int ColumnCount { get; }
    public List<TableRow> Rows { get; }

    /// <summary>
    /// With ColumnCount 3, AddRow("a", "b") stores a row of three paragraphs whose last one is
    /// empty, and four strings throw.
    /// </summary>
    public void AddRow(params string[] items)
    {
        if ((items.Length) > ColumnCount) throw new Exception(MsgInvalidNumberOfItems);

        Rows.Add(new TableRow(ColumnCount, items));
    }

    public void AddRow(params Paragraph[] items)
    {
        if ((items.Length) > ColumnCount) throw new Exception(MsgInvalidNumberOfItems);

        Rows.Add(new TableRow(ColumnCount, items));
    }

    public void AddRow(params ParagraphItemBase[] items)
    {
        if ((items.Length) > ColumnCount) throw new Exception(MsgInvalidNumberOfItems);

        // no direct cast is possible here
        var paragraphs = items.Select(x => new Paragraph(x)).ToArray();
        // Each item became its own single-item paragraph, and the Paragraph overload repeats the
        // length check and builds the padded row.
        this.AddRow(paragraphs);
    }
}
