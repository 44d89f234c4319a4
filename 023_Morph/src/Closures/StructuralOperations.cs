using System.Collections;
using Morph.Server.FSLogic.Models.DynamicLicenses;

namespace Closures
{
    /// <summary>
    /// The structural comparisons of the licence pack records: field by field in their declared
    /// order, the first difference deciding.
    /// </summary>
    internal static class StructuralOperations
    {
        internal static int CompareLicensePackCounters(LicensePackCounters x, LicensePackCounters y, IComparer comp)
        {
            int c = x.TotalCapacity.CompareTo(y.TotalCapacity);
            if (c != 0) return c;
            c = x.Assigned.CompareTo(y.Assigned);
            if (c != 0) return c;
            c = x.Available.CompareTo(y.Available);
            return c != 0 ? c : x.Oversubscribed.CompareTo(y.Oversubscribed);
        }

        internal static int CompareLicensePackCountersStructural(LicensePackCounters x, LicensePackCounters y, IComparer comp) =>
            CompareLicensePackCounters(x, y, comp);
    }
}
