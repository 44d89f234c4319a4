/*
 * One table row as a list of cell paragraphs. Both item constructors copy the given cells in
 * order, then pad with empty paragraphs up to ColumnCount. Extra cells beyond ColumnCount are
 * kept; Table.AddRow rejects that case before a row is built.
 */
using System.Collections.Generic;

namespace Morph.CSContracts.Documentation;

public class TableRow
{
    public TableRow(int columnCount)
    {
        Items = new List<Paragraph>();
        ColumnCount = columnCount;
    }

    public TableRow(int columnCount, params Paragraph[] items) : this(columnCount)
    {
        for (int i = 0; i < items.Length; i++)
        {
            Items.Add(items[i]);
        }

        EnsureEnoughColumns(items.Length);
    }

    public TableRow(int columnCount, params string[] items) : this(columnCount)
    {
        for (int i = 0; i < items.Length; i++)
        {
            Items.Add(new Paragraph(items[i]));
        }

        EnsureEnoughColumns(items.Length);

    }

    public List<Paragraph> Items { get; init; }
    public int ColumnCount { get; init; }

    /// <summary>
    /// With ColumnCount 4 and 1 item, three empty paragraphs are appended; a zero or negative
    /// difference adds nothing.
    /// </summary>
    void EnsureEnoughColumns(int actualLength)
    {
        var missingColCount = ColumnCount - actualLength;

        if (missingColCount > 0)
        {
            for (int i = 0; i < missingColCount; i++)
            {
                Items.Add(new Paragraph());
            }
        }
    }
}
