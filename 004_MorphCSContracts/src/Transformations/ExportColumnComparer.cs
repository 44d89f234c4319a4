using System.Collections.Generic;

namespace Morph.CSContracts.Transformations
{
    /// <summary>
    /// Provides methods to compare columns to construct hash tables and performs comparisons during search and sort operations.
    /// </summary>
    public class ExportColumnComparer : IEqualityComparer<ExportColumn>
    {
        /// <summary>
        /// Determines whether the specified columns are equal.
        /// </summary>
        /// <param name="x">First column to compare.</param>
        /// <param name="y">Second column to compare.</param>
        /// <returns></returns>
        public bool Equals(ExportColumn x, ExportColumn y)
        {
            // Two nulls are not equal here; any null makes the result false.
            return x != null && y != null && x.Name == y.Name && x.Type == y.Type;
        }

        /// <summary>
        /// Returns a hash code for column.
        /// </summary>
        /// <param name="obj">A column.</param>
        public int GetHashCode(ExportColumn obj) => System.HashCode.Combine(obj.Name, obj.Type);
    }
}
