using System;
using System.Threading;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    /// <summary>
    /// Turns cells and columns into compressed columns: a vocabulary of the distinct cells and a
    /// packed vector of their indexes, row by row. Cancellation is checked while cells are read.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class Compression
    {
        /// <summary>The cells as a compressed column with an exact vocabulary, rows in order.</summary>
        public static ColumnBase compressCells(CancellationToken token, Cell[] cells)
        {
            ProtoColumn proto = new ProtoColumn(string.Empty, new MetaColumn(string.Empty), FSharpOption<int>.Some(cells.Length));
            for (int i = 0; i < cells.Length; i++)
            {
                if ((i & 0xFFF) == 0)
                {
                    token.ThrowIfCancellationRequested();
                }
                proto.Add(cells[i]);
            }
            return proto.ToColumn();
        }

        /// <summary>
        /// A constant or compressed column comes back as it is; any other column is compressed.
        /// With detectConstant, a column of at least one row whose rows all hold the same cell
        /// becomes a constant column, so callers can take the one-value path.
        /// </summary>
        public static ColumnBase compressColumn(bool detectConstant, CancellationToken token, ColumnBase column)
        {
            ColumnBase result = column is ConstantColumn || column is CompressedColumn ? column : compressCells(token, decompress(token, column));
            if (detectConstant && !(result is ConstantColumn) && result.Length > 0)
            {
                Cell first = result.GetItem(0);
                for (int i = 1; i < result.Length; i++)
                {
                    if ((i & 0xFFF) == 0)
                    {
                        token.ThrowIfCancellationRequested();
                    }
                    if (!first.Equals(result.GetItem(i)))
                    {
                        return result;
                    }
                }
                return new ConstantColumn(result.Length, first);
            }
            return result;
        }

        /// <summary>Every row of the column as a cell.</summary>
        public static Cell[] decompress(CancellationToken token, ColumnBase column)
        {
            Cell[] cells = new Cell[column.Length];
            for (int i = 0; i < cells.Length; i++)
            {
                if ((i & 0xFFF) == 0)
                {
                    token.ThrowIfCancellationRequested();
                }
                cells[i] = column.GetItem(i);
            }
            return cells;
        }
    }
}
