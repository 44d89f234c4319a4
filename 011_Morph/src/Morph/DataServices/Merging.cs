using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.FSContracts;

namespace Morph.DataServices
{
    /// <summary>
    /// Joins the columns of two datasets on their matching key columns.
    /// </summary>
    public static class Merging
    {
        /// <summary>How rows of the first and second dataset are paired.</summary>
        public enum JoinType
        {
            /// <summary>Every first row once, with the first matching second row (or empty cells).</summary>
            LookupJoin,
            /// <summary>Every first row, once per matching second row (or once with empty cells).</summary>
            LeftJoin,
            /// <summary>The left join, then the second rows no first row matched.</summary>
            FullJoin,
            /// <summary>Only the pairs of matching rows.</summary>
            InnerJoin,
        }

        /// <summary>
        /// What a join takes: the first dataset's fields and row count, the second's row count, the
        /// key fields of each (index-aligned: FirstKeys[i] is joined with SecondKeys[i]) and the
        /// second dataset's fields carried into the output.
        /// </summary>
        public sealed class MergeArgs
        {
            public MergeArgs(CancellationToken token, FSharpFunc<Field, Field> involvedField, JoinType joinType, Field[] firstFields, int firstLength, int secondLength, Field[] firstKeys, Field[] secondKeys, Field[] columns)
            {
                Token = token;
                InvolvedField = involvedField;
                JoinType = joinType;
                FirstFields = firstFields;
                FirstLength = firstLength;
                SecondLength = secondLength;
                FirstKeys = firstKeys;
                SecondKeys = secondKeys;
                Columns = columns;
            }

            public CancellationToken Token { get; }

            /// <summary>Applied to each carried field of the second dataset.</summary>
            public FSharpFunc<Field, Field> InvolvedField { get; }

            public JoinType JoinType { get; }

            public Field[] FirstFields { get; }

            public int FirstLength { get; }

            public int SecondLength { get; }

            public Field[] FirstKeys { get; }

            public Field[] SecondKeys { get; }

            public Field[] Columns { get; }
        }

        /// <summary>
        /// The joined fields: the first dataset's fields, then the carried fields of the second.
        /// Keys match when all their cells are equal; a key with an empty cell matches nothing.
        /// Rows of the first dataset come in their order, each followed by its matches in the
        /// second's order; a full join then adds the unmatched second rows, whose first key
        /// fields take the second's key values. Item1 holds the warnings (none so far).
        /// </summary>
        public static Tuple<List<string>, Field[]> JoinColumns(MergeArgs args)
        {
            if (args.FirstKeys.Length != args.SecondKeys.Length)
            {
                throw new ArgumentException(nameof(args.SecondKeys));
            }
            CancellationToken token = args.Token;
            int keyCount = args.FirstKeys.Length;
            var index = new Dictionary<Cell[], List<int>>(new KeyComparer());
            for (int row = 0; row < args.SecondLength; row++)
            {
                if ((row & 0xFFF) == 0)
                {
                    token.ThrowIfCancellationRequested();
                }
                Cell[] key = KeyOf(args.SecondKeys, row);
                if (key == null)
                {
                    continue;
                }
                if (!index.TryGetValue(key, out List<int> rows))
                {
                    rows = new List<int>();
                    index.Add(key, rows);
                }
                rows.Add(row);
            }

            var firstRows = new List<int>();
            var secondRows = new List<int>();
            bool[] secondMatched = new bool[args.SecondLength];
            for (int row = 0; row < args.FirstLength; row++)
            {
                if ((row & 0xFFF) == 0)
                {
                    token.ThrowIfCancellationRequested();
                }
                Cell[] key = keyCount == 0 ? null : KeyOf(args.FirstKeys, row);
                List<int> matches = null;
                if (key != null)
                {
                    index.TryGetValue(key, out matches);
                }
                if (matches == null || matches.Count == 0)
                {
                    if (args.JoinType != JoinType.InnerJoin)
                    {
                        firstRows.Add(row);
                        secondRows.Add(-1);
                    }
                    continue;
                }
                if (args.JoinType == JoinType.LookupJoin)
                {
                    firstRows.Add(row);
                    secondRows.Add(matches[0]);
                    secondMatched[matches[0]] = true;
                    continue;
                }
                foreach (int match in matches)
                {
                    firstRows.Add(row);
                    secondRows.Add(match);
                    secondMatched[match] = true;
                }
            }
            if (args.JoinType == JoinType.FullJoin)
            {
                for (int row = 0; row < args.SecondLength; row++)
                {
                    if (!secondMatched[row])
                    {
                        firstRows.Add(-1);
                        secondRows.Add(row);
                    }
                }
            }

            int[] firstIndexes = firstRows.ToArray();
            int[] secondIndexes = secondRows.ToArray();
            var result = new Field[args.FirstFields.Length + args.Columns.Length];
            for (int f = 0; f < args.FirstFields.Length; f++)
            {
                Field field = args.FirstFields[f];
                int key = Array.IndexOf(args.FirstKeys, field);
                Field fallback = key >= 0 ? args.SecondKeys[key] : null;
                result[f] = new Field(field, BuildColumn(token, field, firstIndexes, fallback, secondIndexes));
            }
            for (int c = 0; c < args.Columns.Length; c++)
            {
                Field field = args.Columns[c];
                Field built = new Field(field, BuildColumn(token, field, secondIndexes, null, null));
                result[args.FirstFields.Length + c] = args.InvolvedField.Invoke(built);
            }
            return Tuple.Create(new List<string>(), result);
        }

        /// <summary>The key cells of a row, or null when one of them is empty.</summary>
        private static Cell[] KeyOf(Field[] keys, int row)
        {
            Cell[] key = new Cell[keys.Length];
            for (int k = 0; k < keys.Length; k++)
            {
                Cell cell = keys[k].Column.GetItem(row);
                if (cell.IsNothing)
                {
                    return null;
                }
                key[k] = cell;
            }
            return key;
        }

        /// <summary>
        /// The field's cells at rows; a row of -1 takes the fallback field's cell at the same
        /// position of fallbackRows, or an empty cell when there is no fallback.
        /// </summary>
        private static ColumnBase BuildColumn(CancellationToken token, Field field, int[] rows, Field fallback, int[] fallbackRows)
        {
            ColumnBase column = field.Column;
            Cell[] cells = new Cell[rows.Length];
            for (int i = 0; i < cells.Length; i++)
            {
                if ((i & 0xFFF) == 0)
                {
                    token.ThrowIfCancellationRequested();
                }
                int row = rows[i];
                if (row >= 0)
                {
                    cells[i] = column.GetItem(row);
                }
                else if (fallback != null && fallbackRows[i] >= 0)
                {
                    cells[i] = fallback.Column.GetItem(fallbackRows[i]);
                }
                else
                {
                    cells[i] = Cell.Nothing;
                }
            }
            return Compression.compressCells(token, cells);
        }

        private sealed class KeyComparer : IEqualityComparer<Cell[]>
        {
            public bool Equals(Cell[] x, Cell[] y)
            {
                for (int i = 0; i < x.Length; i++)
                {
                    if (!CellEqualityComparer.Instance.Equals(x[i], y[i]))
                    {
                        return false;
                    }
                }
                return true;
            }

            public int GetHashCode(Cell[] key)
            {
                int hash = 17;
                foreach (Cell cell in key)
                {
                    hash = hash * 31 + CellEqualityComparer.Instance.GetHashCode(cell);
                }
                return hash;
            }
        }
    }
}
