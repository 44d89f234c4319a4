using System;
using System.Collections.Generic;
using System.Threading;

namespace Morph.FSContracts
{
    public partial class Field
    {
        /// <summary>
        /// The distinct cells of the field: a compressed column's used vocabulary, a constant
        /// column's value (none for no rows), and for any other column each distinct cell once,
        /// in order of first appearance.
        /// </summary>
        public Cell[] GetUniqueValues(CancellationToken token)
        {
            switch (column)
            {
                case CompressedColumn compressed:
                    return compressed.GetUniqueValues(token);
                case ConstantColumn constant:
                    return constant.Length == 0 ? Array.Empty<Cell>() : new[] { constant.Constant };
                default:
                    HashSet<Cell> seen = new HashSet<Cell>(CellEqualityComparer.Instance);
                    List<Cell> values = new List<Cell>();
                    for (int i = 0; i < column.Length; i++)
                    {
                        token.ThrowIfCancellationRequested();
                        Cell cell = column.GetItem(i);
                        if (seen.Add(cell))
                        {
                            values.Add(cell);
                        }
                    }
                    return values.ToArray();
            }
        }

        /// <summary>
        /// The distinct cells of the field, in order of first appearance, and beside each (same index) the number of
        /// rows that hold it.
        /// </summary>
        public Tuple<Cell[], int[]> GetUniqueValuesWithCounts(CancellationToken token)
        {
            Dictionary<Cell, int> indexes = new Dictionary<Cell, int>(CellEqualityComparer.Instance);
            List<Cell> values = new List<Cell>();
            List<int> counts = new List<int>();
            for (int i = 0; i < column.Length; i++)
            {
                token.ThrowIfCancellationRequested();
                Cell cell = column.GetItem(i);
                if (indexes.TryGetValue(cell, out int index))
                {
                    counts[index]++;
                }
                else
                {
                    indexes.Add(cell, values.Count);
                    values.Add(cell);
                    counts.Add(1);
                }
            }
            return Tuple.Create(values.ToArray(), counts.ToArray());
        }
    }
}
