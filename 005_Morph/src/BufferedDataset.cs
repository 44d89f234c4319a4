/*
 * Appends rows of objects to a set of buffered columns, taking either a contiguous slice of the
 * row or a list of row positions. Each overload writes exactly one entry into every column,
 * padding with empty cells where the row has no value, so all columns keep equal length, and each
 * then raises WriteCount by one.
 */
using System.Collections.Generic;
using Morph.DataDrivers.Common.ProtoDataset;

/// <summary>
/// Buffers rows of objects into columns.
/// </summary>
internal sealed class BufferedDataset : BufferedColumnSet
{
    public BufferedDataset(IEnumerable<string> columnNames)
        : base(columnNames, BufferedProtoColumnsFactory.CreateWithDefaultProcessor())
    {
    }

    public void AppendRow(IList<object> row, bool useRowLength, bool firstOption, bool secondOption)
    {
        // With useRowLength the whole row is taken, so an empty row gives lastIndex -1; otherwise
        // the slice stops at the last column.
        var lastIndex = useRowLength ? row.Count - 1 : this.Columns.Length - 1;
        this.AppendRow(row, 0, lastIndex, firstOption, secondOption);
    }

    public void AppendRow(IList<object> row, int firstIndex, int lastIndex, bool firstOption, bool secondOption)
    {
        var count = lastIndex - firstIndex + 1;
        this.EnsureColumns(count);

        for (var i = 0; i < this.Columns.Length; i++)
        {
            // Column i takes row[firstIndex + i]; for firstIndex 2, lastIndex 4, a row of four
            // items and five columns, columns 0 and 1 get row[2] and row[3], and columns 2 to 4
            // get empty cells.
            var index = firstIndex + i;
            if (index >= firstIndex && index <= lastIndex)
            {
                if (index < row.Count)
                {
                    ProtoColumnExtensions.AddObject(this.Columns[i], row[index], firstOption, secondOption, default);
                }
                else
                {
                    this.Columns[i].AddNothing();
                }
            }
            else
            {
                this.Columns[i].AddNothing();
            }
        }

        this.WriteCount++;
    }

    public void AppendRow(IList<object> row, int[] indexes, bool firstOption, bool secondOption)
    {
        this.EnsureColumns(indexes.Length);

        for (var i = 0; i < this.Columns.Length; i++)
        {
            if (i < indexes.Length)
            {
                var index = indexes[i];
                if (index < row.Count)
                {
                    ProtoColumnExtensions.AddObject(this.Columns[i], row[index], firstOption, secondOption, default);
                }
                else
                {
                    this.Columns[i].AddNothing();
                }
            }
            else
            {
                this.Columns[i].AddNothing();
            }
        }

        this.WriteCount++;
    }
}
