using System;
using System.Collections.Generic;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Value equality on name, type and format; two nulls are equal, a null and a column are not,
    /// and a null format is compared without throwing.
    /// </summary>
    public class TenTenDataColumnComparer : IEqualityComparer<TenTenDataColumn>
    {
        public bool Equals(TenTenDataColumn x, TenTenDataColumn y)
        {
            if (ReferenceEquals(x, y)) return true;
            return (x != null) && (y != null)
                && (x.Name == y.Name)
                && (x.Type == y.Type)
                && (x.Format == null ? y.Format == null : x.Format.Equals(y.Format));
        }

        /// <summary>
        /// The hash comes from the compared fields name and type; the format has no value hash.
        /// </summary>
        public int GetHashCode(TenTenDataColumn obj)
        {
            object name = obj.Name;
            object type = obj.Type;
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + (name == null ? 0 : name.GetHashCode());
                hash = hash * 31 + (type == null ? 0 : type.GetHashCode());
                return hash;
            }
        }
    }
}
