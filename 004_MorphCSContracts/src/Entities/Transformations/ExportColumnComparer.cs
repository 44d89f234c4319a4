/*
 * Treats two export columns as equal when both are non-null and have the same name and type; two
 * nulls are not equal.
 */
using System;
using System.Collections.Generic;

namespace Morph.CSContracts.Entities.Transformations {
    public class ExportColumnComparer : IEqualityComparer<ExportColumn> {

        public bool Equals(ExportColumn x, ExportColumn y) {
            return x != null && y != null &&
                x.Name == y.Name && x.Type == y.Type;
        }

        public int GetHashCode(ExportColumn obj) {
            if (obj == null) return 0;
            // A null name hashes like an empty string, and the name and type hashes are XORed, so
            // equal columns always produce the same hash.
            return (obj.Name ?? string.Empty).GetHashCode() ^ obj.Type.GetHashCode();
        }
    }
}
