using System;
using System.Collections.Generic;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Value equality on name, type and format; a null on either side is never equal, not even two
    /// nulls.
    /// </summary>
    public class TenTenDataColumnComparer : IEqualityComparer<TenTenDataColumn>
    {
        public bool Equals(TenTenDataColumn x, TenTenDataColumn y)
        {
            return (x != null) && (y != null)
                && (x.Name == y.Name)
                && (x.Type == y.Type)
                && (x.Format.Equals(y.Format));
        }

        /// <summary>
        /// The hash comes from the reference, not from the compared fields.
        /// </summary>
        public int GetHashCode(TenTenDataColumn obj)
        {
            return obj.GetHashCode();
        }
    }
}
