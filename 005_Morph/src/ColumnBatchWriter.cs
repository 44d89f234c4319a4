/*
 * Converts one column's cells into typed values and writes them to a Parquet column in batches.
 * WriteValue gets a logical writer for T and passes it to WriteBatch, which copies cells starting
 * at columnIndex into pooled arrays. The Filler delegate then converts those cells to T values,
 * and the batch is written unless cancellation was requested.
 */
using System;
using System.Buffers;
using System.Threading;
using Morph.DataDrivers.Parquet;
using Morph.FSContracts;
using ParquetSharp;

/// <summary>
/// Writes the cells of a column to a Parquet column in batches.
/// </summary>
/// <typeparam name="T">Parquet value type.</typeparam>
internal sealed class ColumnBatchWriter<T> : ParquetColumnWriterBase
{
    private static Type dataType = typeof(T);

    protected CancellationToken CancelToken;

    /// <summary>
    /// Called with this writer, the cells, and a value span of the same length that it must fill.
    /// </summary>
    protected ColumnBatchWriter<T>.CellFiller Filler;

    public ColumnBatchWriter(ColumnBatchWriter<T>.CellFiller filler, ColumnBase column, ParquetExportColumn exportColumn, CancellationToken cancellationToken)
    {
        this.Filler = filler;
        this.column = column;
        this.CancelToken = cancellationToken;
        this.exportColumn = exportColumn;
    }

    internal override Type GetDataType() => ColumnBatchWriter<T>.dataType;

    internal override void WriteValue(int count, ColumnWriter columnWriter)
    {
        LogicalColumnWriter<T> logicalWriter = columnWriter.LogicalWriterOverride<T>(4096);
        this.WriteBatch(count, logicalWriter);
    }

    protected long WriteBatch(int requested, LogicalColumnWriter<T> writer)
    {
        // Limits the batch to the cells left after columnIndex. For example, length 10000,
        // columnIndex 8192 and requested 4096 give 1808; a result of zero or less writes nothing.
        int count = Math.Min(requested, this.column.Length - this.columnIndex);
        if (count <= 0)
        {
            return 0L;
        }

        // Pooled arrays may be longer than count, so only the first count slots are used, through
        // the spans below.
        T[] values = ArrayPool<T>.Shared.Rent(count);
        Cell[] cells = ArrayPool<Cell>.Shared.Rent(count);
        try
        {
            for (int i = 0; i < count; i++)
            {
                cells[i] = this.column.GetItem(this.columnIndex + i);
            }

            Span<T> batch = values.AsSpan(0, count);
            this.Filler(this, cells.AsSpan(0, count), batch);
            // Checked after filling and before writing, so a cancelled batch is never written.
            this.CancelToken.ThrowIfCancellationRequested();
            writer.WriteBatch(batch);
        }
        finally
        {
            ArrayPool<T>.Shared.Return(values, false);
            ArrayPool<Cell>.Shared.Return(cells, false);
        }

        return this.columnIndex;
    }

    internal delegate void CellFiller(ParquetColumnWriterBase writer, Span<Cell> cells, Span<T> values);
}
