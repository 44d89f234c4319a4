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
    }
}
