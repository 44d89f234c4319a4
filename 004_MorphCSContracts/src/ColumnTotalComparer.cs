using System;
using System.Collections.Generic;
using Morph.CSContracts.PdfReporting;

namespace Morph.CSContracts
{
    /// <summary>
    /// Compares report table column totals by what an edit can change: the column and its aggregation (the
    /// computed result is left out). The report editors use it to tell whether the totals changed since a copy
    /// was kept; it serves the totals of tab report tables too, which are PdfReporting column totals.
    /// </summary>
    public class ColumnTotalComparer : IEqualityComparer<ColumnTotal>
    {
        public bool Equals(ColumnTotal x, ColumnTotal y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null)
                return false;
            return x.ColumnName == y.ColumnName && x.Aggregation.Equals(y.Aggregation);
        }

        public int GetHashCode(ColumnTotal obj)
        {
            return obj == null ? 0 : HashCode.Combine(obj.ColumnName, obj.Aggregation);
        }
    }
}
