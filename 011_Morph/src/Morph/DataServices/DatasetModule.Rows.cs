using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.FSContracts;

namespace Morph.DataServices
{
    public static partial class DatasetModule
    {
        /// <summary>
        /// The fields rebuilt with the rows at rowIndexes, in that order (an index may repeat);
        /// a negative index (-1, as the row filters give for a row to drop) drops its entry.
        /// Each field keeps its name and metadata; a constant column stays constant.
        /// </summary>
        public static Field[] Build(CancellationToken token, int[] rowIndexes, Field[] fields)
        {
            if (Array.Exists(rowIndexes, index => index < 0))
            {
                rowIndexes = Array.FindAll(rowIndexes, index => index >= 0);
            }
            Field[] result = new Field[fields.Length];
            for (int f = 0; f < fields.Length; f++)
            {
                ColumnBase column = fields[f].Column;
                if (column is ConstantColumn constant)
                {
                    result[f] = new Field(fields[f], new ConstantColumn(rowIndexes.Length, constant.Constant));
                    continue;
                }
                Cell[] cells = new Cell[rowIndexes.Length];
                for (int i = 0; i < cells.Length; i++)
                {
                    if ((i & 0xFFF) == 0)
                    {
                        token.ThrowIfCancellationRequested();
                    }
                    cells[i] = column.GetItem(rowIndexes[i]);
                }
                result[f] = new Field(fields[f], Compression.compressCells(token, cells));
            }
            return result;
        }

        /// <summary>The fields with only the rows at rows, in that order.</summary>
        public static Field[] SelectRows(int[] rows, CancellationToken token, Field[] fields) => Build(token, rows, fields);

        /// <summary>The rows from first to last, both included, up to the last row there is; none when last is below first.</summary>
        public static Field[] keepRows(int first, int last, Field[] fields)
        {
            int count = Math.Max(0, Math.Min(last, length(fields) - 1) - first + 1);
            int[] rows = new int[count];
            for (int i = 0; i < count; i++)
            {
                rows[i] = first + i;
            }
            return Build(CancellationToken.None, rows, fields);
        }

        /// <summary>The fields with no rows: names, metadata and order kept.</summary>
        public static Field[] trim(Field[] fields) => Build(CancellationToken.None, Array.Empty<int>(), fields);

        /// <summary>The rows whose index the predicate keeps, in their order.</summary>
        public static Field[] Filter(FSharpFunc<int, bool> predicate, CancellationToken token, Field[] fields)
        {
            int length = DatasetModule.length(fields);
            List<int> kept = new List<int>();
            for (int i = 0; i < length; i++)
            {
                token.ThrowIfCancellationRequested();
                if (predicate.Invoke(i))
                {
                    kept.Add(i);
                }
            }
            return Build(token, kept.ToArray(), fields);
        }
    }
}
