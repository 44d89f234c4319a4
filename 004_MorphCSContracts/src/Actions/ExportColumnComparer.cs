/*
 * Compares export columns by name and type alone; a null on either side never matches.
 */
using System;
using System.Collections.Generic;

namespace Morph.CSContracts.Actions
{
    public class ExportColumnComparer : IEqualityComparer<ExportColumn>
    {
        public ExportColumnComparer()
        {
        }

        public bool Equals(ExportColumn x, ExportColumn y)
        {
            return x != null && y != null && x.Name == y.Name && x.Type == y.Type;
        }

        public int GetHashCode(ExportColumn obj)
        {
            // Hashes the same two fields Equals compares, so equal columns share a hash.
            return HashCode.Combine(obj.Name, obj.Type);
        }
    }
}
