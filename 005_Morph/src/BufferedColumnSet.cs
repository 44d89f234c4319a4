/*
 * Writes rows across a set of buffered columns made by a factory. Each write adds one entry to
 * every column, either a value or an AddNothing placeholder, so all columns keep the same length.
 * WriteCount counts the rows written so far and is passed to columns inserted later. The set owns
 * the factory: Dispose disposes it, and ToDataset has it turn the columns into fields.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Morph.FSContracts;

internal abstract class BufferedColumnSet : IDisposable
{
    protected BufferedProtoColumn[] Columns;
    protected int WriteCount;
    private Morph.DataDrivers.Common.ProtoDataset.BufferedProtoColumnsFactory factory;

    protected BufferedColumnSet(IEnumerable<string> columnNames, Morph.DataDrivers.Common.ProtoDataset.BufferedProtoColumnsFactory factory)
    {
        this.factory = factory;
        Columns = factory.CreateProtoColumns(columnNames);
    }

    public int GetColumnCount()
    {
        return Columns.Length;
    }

    public void Dispose()
    {
        factory.Dispose();
    }

    public void AppendColumns(int count)
    {
        InsertColumns(count, Columns.Length);
    }

    /// <summary>
    /// For example, three columns with count 2 at index 1 give a five-slot array: old column 0
    /// stays at 0, old columns 1 and 2 move to 3 and 4, and new unnamed columns fill 1 and 2. An
    /// index equal to the length appends, and count 0 leaves the array unchanged.
    /// </summary>
    public void InsertColumns(int count, int index)
    {
        if (count < 0)
        {
            throw new ArgumentOutOfRangeException(StringResolver.Lookup(-1523343255), StringResolver.Lookup(-1523341540));
        }
        if (index < 0 || index > Columns.Length)
        {
            throw new ArgumentOutOfRangeException(StringResolver.Lookup(-1523343268), StringResolver.Lookup(-1523343155));
        }
        if (count == 0)
        {
            return;
        }
        var newColumns = new BufferedProtoColumn[Columns.Length + count];
        Array.Copy(Columns, 0, newColumns, 0, index);
        Array.Copy(Columns, index, newColumns, index + count, Columns.Length - index);
        for (int i = 0; i < count; i++)
        {
            BufferedProtoColumn column = factory.CreateProtoColumn(string.Empty);
            // Each new column is told how many rows were written before it existed.
            column.Offset(WriteCount);
            newColumns[index + i] = column;
        }
        Columns = newColumns;
    }

    protected void EnsureColumns(int count)
    {
        if (count > Columns.Length)
        {
            AppendColumns(count - Columns.Length);
        }
    }

    /// <summary>
    /// Values beyond the column count are dropped unless growColumns first adds columns for them.
    /// Columns beyond the values get a placeholder.
    /// </summary>
    public void WriteRows<T>(IList<T> values, Action<T, int, BufferedProtoColumn> writer, bool growColumns)
    {
        if (growColumns)
        {
            EnsureColumns(values.Count);
        }
        for (int i = 0; i < Columns.Length; i++)
        {
            if (i < values.Count)
            {
                writer(values[i], i, Columns[i]);
            }
            else
            {
                Columns[i].AddNothing();
            }
        }
        WriteCount++;
    }

    /// <summary>
    /// mapping[i] is the source index for column i, and an index at or past values.Count writes
    /// default(T). For example, mapping {2, 0} with two values writes default(T) to column 0 and
    /// values[0] to column 1.
    /// </summary>
    public void WriteRowsMapped<T>(IList<T> values, Action<T, int, BufferedProtoColumn> writer, int[] mapping)
    {
        if (mapping.Length != Columns.Length)
        {
            throw new ArgumentException(StringResolver.Lookup(-1523342852), StringResolver.Lookup(-1523343277));
        }
        for (int i = 0; i < Columns.Length; i++)
        {
            int sourceIndex = mapping[i];
            T value = sourceIndex >= values.Count ? default(T) : values[sourceIndex];
            writer(value, i, Columns[i]);
        }
        WriteCount++;
    }

    public void AppendEmptyRow()
    {
        for (int i = 0; i < Columns.Length; i++)
        {
            Columns[i].AddNothing();
        }
        WriteCount++;
    }

    public Field[] ToDataset(CancellationToken cancellationToken)
    {
        return factory.ToDataset(Columns, cancellationToken);
    }
}
