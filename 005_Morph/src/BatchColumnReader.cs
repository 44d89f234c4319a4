/*
 * Reads a Parquet column as logical values of T in chunks and passes each chunk, with the target
 * column, to a caller-supplied callback. ReadColumnValue wraps the raw column reader and hands it
 * to ReadAllBatches, which reuses one pooled buffer for every chunk.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Morph.CSContracts.Util;
using Morph.DataServices;
using Morph.FSContracts;
using ParquetSharp;

internal sealed class BatchColumnReader<T> : ColumnReaderBase
{

    /// <summary>
    /// Create a logical-typed column reader from a 
    /// Parquet column reader.
    /// </summary>
    internal override void ReadColumnValue(long maxRows, ColumnReader _columnReader)
    {
        var _logicalReader =
              _columnReader.LogicalReaderOverride<T>(4096);
        this.ReadAllBatches(maxRows, _logicalReader);
    }



    private static Type _type = typeof(T);

    /// <summary>
    /// The span points into the pooled buffer and is valid only during the call, because the next
    /// chunk overwrites the buffer and the buffer goes back to the pool at the end.
    /// </summary>
    internal delegate void BatchCallback(ReadOnlySpan<T> values, ProtoColumn column);

    public BatchColumnReader(BatchCallback callback, int batchSize, ProtoColumn protoColumn, CancellationToken cancellationToken)

    {
        Callback = callback;
        BatchSize = batchSize;
        column = protoColumn;
        Token = cancellationToken;
    }

    protected CancellationToken Token;
    protected BatchCallback Callback;
    protected int BatchSize;

    /// <summary>
    /// Read batches of a given size from a LogicalColumnReader into a ProtoDataset's column
    /// </summary>
    protected long ReadAllBatches(long maxRows, LogicalColumnReader<T> logicalReader)
    {
        const int batchSize = 2000;

        long rowsRead = 0;
        // checked throws OverflowException when maxRows exceeds int.MaxValue. For example, maxRows
        // 4500 gives (4500 + 1999) / 2000 = 3 chunks of 2000, 2000 and 500 rows, and maxRows 0
        // gives no chunks and returns 0.
        int totalRows = checked((int)maxRows);
        var _numBatches = (totalRows + batchSize - 1) / batchSize;
        T[] values;

        values = ArrayPool<T>.Shared.Rent(batchSize);
        Span<T> spanBuffer;
        try
        {
            for (int _batch = 0; _batch < _numBatches; _batch++)
            {

                int batchStart = _batch * batchSize;
                int batchRows = Math.Min(totalRows - batchStart, batchSize);

                spanBuffer = values.AsSpan(0, batchRows);
                int rowsRead_ = logicalReader.ReadBatch(spanBuffer);
                rowsRead += rowsRead_;

                // Cancellation is checked before the callback, so values read after a cancel are
                // not delivered. It is checked again after the callback, so no further read
                // starts.
                Token.ThrowIfCancellationRequested();
                Callback(spanBuffer, column);
                Token.ThrowIfCancellationRequested();
            }
        }
        finally
        {
            ArrayPool<T>.Shared.Return(values);
        }

        return rowsRead;
    }

}
