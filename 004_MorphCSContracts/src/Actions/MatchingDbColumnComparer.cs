using System.Collections.Generic;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Compare <see cref="MatchingDbColumn"/> objects.
    /// </summary>
    public class MatchingDbColumnComparer : IEqualityComparer<MatchingDbColumn>
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public MatchingDbColumnComparer()
        {
        }

        /// <summary>
        /// Compare <see cref="MatchingDbColumn"/> instances.
        /// </summary>
        /// <param name="x">First instance to compare.</param>
        /// <param name="y">Second instance to compare.</param>
        /// <returns>True if equal, false if not.</returns>
        public bool Equals(MatchingDbColumn x, MatchingDbColumn y)
        {
            // Null checks
            if (x == null || y == null)
                return false;
            // Database column name
            if (x.DbColumnName != y.DbColumnName)
                return false;
            // ColumnNameOrValue
            if (x.ColumnNameOrValue != null && !x.ColumnNameOrValue.Equals(y.ColumnNameOrValue))
                return false;
            // The objects are the same
            return true;
        }

        /// <summary>
        /// Gets the hash code to use when sorting elements in hash join algorithms.
        /// </summary>
        /// <param name="obj">Object to compute the hash code for.</param>
        /// <returns>Hash code.</returns>
        public int GetHashCode(MatchingDbColumn obj)
        {
            // Only DbColumnName is hashed. Equals also requires equal DbColumnName, so equal items
            // always hash alike. A null object or name hashes to 0.
            return obj?.DbColumnName?.GetHashCode() ?? 0;
        }
    }
}
