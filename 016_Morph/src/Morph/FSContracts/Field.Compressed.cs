using System.Collections.Generic;

namespace Morph.FSContracts
{
    public partial class Field
    {
        /// <summary>
        /// The compressed columns among the fields' columns, in field order.
        /// </summary>
        public static CompressedColumn[] selectCompressedColumns(Field[] fields)
        {
            var result = new List<CompressedColumn>(fields.Length);
            foreach (var field in fields)
            {
                if (field.column is CompressedColumn compressed)
                {
                    result.Add(compressed);
                }
            }
            return result.ToArray();
        }
    }
}
