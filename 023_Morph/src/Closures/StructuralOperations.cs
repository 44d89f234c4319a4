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

        // A pack validation error's fields: its pack name, its assignments count and (a reduced capacity) the new
        // capacity. The compare is reached for two errors of one case only (CompareTo orders the cases by tag).
        private static (string packName, int assignmentsCount, int newCapacity) Fields(PackValidationError e) => e switch
        {
            PackValidationError.MissingPack m => (m._packName, m._assignmentsCount, 0),
            PackValidationError.Expired x => (x._packName, x._assignmentsCount, 0),
            PackValidationError.ReducedCapacity r => (r._packName, r._assignmentsCount, r._newCapacity),
            _ => (null, 0, 0)
        };

        internal static int PackValidationError_cmp(PackValidationError x, PackValidationError y, IComparer comp)
        {
            var (a, b) = (Fields(x), Fields(y));
            int c = string.CompareOrdinal(a.packName, b.packName);
            if (c != 0) return c;
            c = a.assignmentsCount.CompareTo(b.assignmentsCount);
            return c != 0 ? c : a.newCapacity.CompareTo(b.newCapacity);
        }

        internal static int PackValidationError_cmpStructural(PackValidationError x, PackValidationError y, IComparer comp) =>
            PackValidationError_cmp(x, y, comp);

        internal static bool PackValidationError_eq(PackValidationError x, PackValidationError y, IEqualityComparer comp) =>
            y != null && x.Tag == y.Tag && Fields(x) == Fields(y);

        internal static bool PackValidationError_eqStructural(PackValidationError x, PackValidationError y, IEqualityComparer comp) =>
            PackValidationError_eq(x, y, comp);

        internal static int PackValidationError_hcode(PackValidationError x, IEqualityComparer comp)
        {
            var f = Fields(x);
            return System.HashCode.Combine(x.Tag, f.packName, f.assignmentsCount, f.newCapacity);
        }
    }
}
