/*
 * Treats two columns as equal when both are non-null and have the same name and width; a null name
 * is hashed as an empty string.
 */
using System.Collections.Generic;

namespace Morph.CSContracts.Actions
{
    public class FixedWidthColumnComparer : IEqualityComparer<FixedWidthColumn>
    {
        #region IEqualityComparer<FixedWidthColumn> Members
        public bool Equals(FixedWidthColumn x, FixedWidthColumn y)
        {
            // Two nulls compare as unequal, although GetHashCode returns 0 for a null column.
            return x != null && y != null && x.Name == y.Name && x.Width == y.Width;
        }

        public int GetHashCode(FixedWidthColumn obj)
        {
            if (obj == null)
            {
                return 0;
            }
            return ((obj.Name ?? string.Empty).GetHashCode() * 397) ^ obj.Width;
        }
        #endregion
    }
}
