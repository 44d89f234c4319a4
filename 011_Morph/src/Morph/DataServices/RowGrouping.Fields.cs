using System.Collections.Generic;
using System.Threading;
using Morph.FSContracts;

namespace Morph.DataServices
{
    public static partial class RowGrouping
    {
        /// <summary>
        /// Groups the row indices 0..length-1 by equal values in every given field (groupColumns
        /// over the fields' compressed columns). A constant field splits no group and is left out;
        /// a field that is not compressed, or whose vocabulary is not exact (one value under two
        /// codes), is compressed anew so that equal values share one code.
        /// </summary>
        public static int[][] groupFields(int length, CancellationToken token, Field[] fields)
        {
            List<CompressedColumn> columns = new List<CompressedColumn>(fields.Length);
            foreach (Field field in fields)
            {
                ColumnBase column = field.Column;
                if (column is ConstantColumn)
                {
                    continue;
                }
                if (!(column is CompressedColumn compressed) || !compressed.IsVocabularyExact)
                {
                    column = Compression.compressCells(token, Compression.decompress(token, column));
                    if (column is ConstantColumn)
                    {
                        continue;
                    }
                    compressed = (CompressedColumn)column;
                }
                columns.Add(compressed);
            }
            return groupColumns(length, token, columns.ToArray());
        }
    }
}
