/*
 * Compares concatenated text columns by name, separator, distinct flag and empty-value flag; two
 * null arguments compare as not equal.
 */
using System.Collections.Generic;

namespace Morph.CSContracts.Actions
{
    public class ConcatenateTextColumnComparer : IEqualityComparer<ConcatenateTextColumn>
    {
        public bool Equals(ConcatenateTextColumn x, ConcatenateTextColumn y)
        {
            return x != null && y != null &&
                x.ColumnName == y.ColumnName &&
                x.Separator.Equals(y.Separator) &&
                x.IsDistinct == y.IsDistinct &&
                x.IgnoreEmptyValues == y.IgnoreEmptyValues;
        }

        public int GetHashCode(ConcatenateTextColumn obj)
        {
            return obj.GetHashCode();
        }
    }
}
