/*
 * Treats two position rules as equal when column name, position and after-column name all match;
 * names are compared ordinally and case-sensitively.
 */
using System.Collections.Generic;

namespace Morph.CSContracts.Actions
{
    public class ColumnPositionRuleComparer : IEqualityComparer<ColumnPositionRule>
    {
        // Methods
        public bool Equals(ColumnPositionRule x, ColumnPositionRule y)
        {
            return (((x != null) && (y != null)) && ((x.ColumnName == y.ColumnName) && (x.Position == y.Position) && (x.AfterColumnName == y.AfterColumnName)));            
        }

        public int GetHashCode(ColumnPositionRule obj)
        {
            // Null names hash like empty strings, and the XOR combination keeps equal rules at
            // equal hashes.
            return (obj.ColumnName ?? string.Empty).GetHashCode() ^ obj.Position.GetHashCode() ^ (obj.AfterColumnName ?? string.Empty).GetHashCode();
        }
    }
}
