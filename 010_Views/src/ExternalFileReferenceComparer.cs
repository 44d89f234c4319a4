/*
 * Equality comparer for ExternalFileReference that hands the comparison to IsSameAs.
 */
using System.Collections.Generic;

internal sealed class ExternalFileReferenceComparer : IEqualityComparer<ExternalFileReference>
{
    public ExternalFileReferenceComparer()
    {
    }

    public bool Equals(ExternalFileReference x, ExternalFileReference y)
    {
        if (x == null && y == null)
        {
            return false;
        }

        if (x != null)
        {
            // A non-null x decides through IsSameAs, which receives y as it is.
            return x.IsSameAs(y);
        }

        return y == null;
    }

    public int GetHashCode(ExternalFileReference obj)
    {
        return obj.GetHashCode();
    }
}
