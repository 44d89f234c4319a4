using System;
using System.Collections.Generic;

namespace Morph.CSContracts.Transformations
{
    /// <summary>
    /// Compares TenTenDataColumn objects by value.
    /// </summary>
    public class TenTenDataColumnComparer : IEqualityComparer<TenTenDataColumn>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public TenTenDataColumnComparer()
        {
        }


        /// <summary>
        /// Compare by value (name/type/format).
        /// </summary>
        /// <param name="x">First object.</param>
        /// <param name="y">Second object.</param>
        /// <returns>True if equal.</returns>
        public bool Equals(TenTenDataColumn x, TenTenDataColumn y)
        {
            // Two nulls compare equal here, and null formats are compared without throwing;
            // formats are compared by value.
            if (ReferenceEquals(x, y)) return true;
            return x != null && y != null && x.Name == y.Name && x.Type == y.Type && (x.Format == null ? y.Format == null : x.Format.Equals(y.Format));
        }

        /// <summary>
        /// Get a hash code for a column.
        /// </summary>
        /// <param name="obj">The column object.</param>
        /// <returns>A hash code.</returns>
        public int GetHashCode(TenTenDataColumn obj)
        {
            // Hashing uses only the name. That is consistent with Equals, because equal columns
            // always have equal names.
            return obj.Name != null ? obj.Name.GetHashCode() : 0;
        }
    }
}
