/*
 * Reduces a client license result to one of three invoicing categories (free or invalid, Plus, or
 * Professional carrying a demo flag and an expiry date) and gives those values equality, hashing
 * and ordering. Create is the entry point from LicenseResultForClients. The two data-less cases
 * are shared singletons, while Professional instances are built through NewProfessional. Tag
 * numbers the cases 0 to 2 and drives comparison, equality and hashing; Professional's status
 * tuple is consulted only after tags match. Debugger display and ToString text come from
 * formatting strings fetched through StringLookup.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;

namespace Morph.Engine.Licensing.Types
{
    /// <summary>
    /// Each case is a nested subclass. The internal constructor stops other assemblies from
    /// deriving, so every instance falls into one of the three cases that Tag's type tests
    /// recognise.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class LicenseResultForInvoicing : IEquatable<LicenseResultForInvoicing>, IStructuralEquatable, IComparable<LicenseResultForInvoicing>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// The FreeOrInvalid case has no data, so this single object is handed to every caller
        /// instead of allocating new ones.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly LicenseResultForInvoicing FreeOrInvalidValue = new FreeOrInvalidCase();

        /// <summary>
        /// Plus is likewise data-less, so one shared object is returned by the Plus property.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly LicenseResultForInvoicing PlusValue = new PlusCase();

        internal LicenseResultForInvoicing()
        {
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static LicenseResultForInvoicing FreeOrInvalid
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            get { return FreeOrInvalidValue; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsFreeOrInvalid
        {
            get { return this is FreeOrInvalidCase; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static LicenseResultForInvoicing Plus
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            get { return PlusValue; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsPlus
        {
            get { return this is PlusCase; }
        }

        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static LicenseResultForInvoicing NewProfessional(Tuple<bool, DateTime> item)
        {
            return new Professional(item);
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsProfessional
        {
            get { return this is Professional; }
        }

        /// <summary>
        /// These numbers fix the case order used by CompareTo (FreeOrInvalid &lt; Plus &lt;
        /// Professional) and serve as the hash for the data-less cases.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int Tag
        {
            get
            {
                // Professional is tested first. Any instance that is neither Professional nor
                // PlusCase falls through to 0, the FreeOrInvalid number.
                if (this is Professional)
                {
                    return 2;
                }
                if (this is PlusCase)
                {
                    return 1;
                }
                return 0;
            }
        }

        internal object __DebugDisplay()
        {
            // The format string is fetched from StringLookup by key and applied to this instance.
            // The DebuggerDisplay attributes on this class and on Professional call this method.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<LicenseResultForInvoicing, string>>(
                new PrintfFormat<FSharpFunc<LicenseResultForInvoicing, string>, Unit, string, string, string>(StringLookup.LookupString(-1667696528))).Invoke(this);
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<LicenseResultForInvoicing, string>>(
                new PrintfFormat<FSharpFunc<LicenseResultForInvoicing, string>, Unit, string, string, LicenseResultForInvoicing>(StringLookup.LookupString(-1667707898))).Invoke(this);
        }

        /// <summary>
        /// Orders by demo flag first, then by date. For example, a demo status (1) against a
        /// non-demo one (0) gives 1 - 0 = 1, so a demo license sorts after a non-demo one whatever
        /// the expiry dates. Only when the flags are equal does DateTime.Compare decide.
        /// </summary>
        private static int CompareStatus(Tuple<bool, DateTime> left, Tuple<bool, DateTime> right)
        {
            int flagDifference = (left.Item1 ? 1 : 0) - (right.Item1 ? 1 : 0);
            if (flagDifference != 0)
            {
                return flagDifference;
            }
            return DateTime.Compare(left.Item2, right.Item2);
        }

        public int CompareTo(LicenseResultForInvoicing obj)
        {
            // A null argument sorts before any instance.
            if (obj == null)
            {
                return 1;
            }
            int thisTag = Tag;
            int otherTag = obj.Tag;
            if (thisTag != otherTag)
            {
                // Comparing Plus (1) with Professional (2) returns 1 - 2 = -1, so Plus sorts
                // first.
                return thisTag - otherTag;
            }
            // With equal tags, only Professional carries data. The cast of obj is therefore valid,
            // and two FreeOrInvalid or two Plus values compare as 0.
            var professional = this as Professional;
            if (professional != null)
            {
                return CompareStatus(professional.Status, ((Professional)obj).Status);
            }
            return 0;
        }

        public int CompareTo(object obj)
        {
            return CompareTo((LicenseResultForInvoicing)obj);
        }

        public int CompareTo(object obj, IComparer comp)
        {
            // The comparer is not used; ordering is identical to the typed overload.
            return CompareTo((LicenseResultForInvoicing)obj);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            var professional = this as Professional;
            if (professional != null)
            {
                // For a Professional, the case number 2 contributes (2 << 6) + (2 >> 2) = 128. A
                // demo flag contributes (1 << 5) + 1 = 33 and a non-demo flag contributes 0. Each
                // of these is mixed with the date hash and a fixed seed.
                int hash = 2;
                int flag = professional.Status.Item1 ? 1 : 0;
                int dateHash = LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<DateTime>(comp, professional.Status.Item2);
                return -1640531527 + ((((flag << 5) + flag) ^ dateHash) + ((hash << 6) + (hash >> 2)));
            }
            // Data-less cases hash to their tag, 0 or 1, which stays consistent with equality
            // because each of those cases is a single shared value.
            return Tag;
        }

        public sealed override int GetHashCode()
        {
            // Routing through the comparer overload keeps hashing for plain dictionaries the same
            // as structural hashing.
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(LicenseResultForInvoicing obj, IEqualityComparer comp)
        {
            if (obj == null)
            {
                return false;
            }
            // Differing tags mean different cases, which also makes the Professional cast below
            // valid.
            if (Tag != obj.Tag)
            {
                return false;
            }
            var professional = this as Professional;
            if (professional != null)
            {
                var other = (Professional)obj;
                if (professional.Status.Item1 == other.Status.Item1)
                {
                    // DateTime.Equals compares tick counts, so two expiries that differ only in
                    // DateTimeKind are treated as equal.
                    return DateTime.Equals(professional.Status.Item2, other.Status.Item2);
                }
                return false;
            }
            return true;
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            var other = obj as LicenseResultForInvoicing;
            if (other != null)
            {
                return Equals(other, comp);
            }
            return false;
        }

        public static LicenseResultForInvoicing Create(LicenseResultForClients licenseResult)
        {
            // A fallback free license and an error are both invoiced as FreeOrInvalid.
            if (licenseResult is LicenseResultForClients.FallbackFreeLicense || licenseResult is LicenseResultForClients.Error)
            {
                return FreeOrInvalid;
            }

            // Every other client result is treated as a License case. Its info supplies both the
            // details tag and the demo flag.
            var license = (LicenseResultForClients.License)licenseResult;
            LicenseInfo info = license.Info;
            LicenseDetails details = info.licenseDetails;
            // Details tags 0, 1 and 2 map to FreeOrInvalid, Plus and Professional. Any other tag
            // is also treated as FreeOrInvalid.
            switch (details.Tag)
            {
                case 0:
                    return FreeOrInvalid;
                case 1:
                    return Plus;
                case 2:
                    var professional = (LicenseDetails.Professional)details;
                    // The demo flag comes from the license info, and the expiry comes from the
                    // Professional details.
                    return NewProfessional(new Tuple<bool, DateTime>(info.isDemoLicense, professional.ProfessionalExpiry));
                default:
                    return FreeOrInvalid;
            }
        }

        public bool Equals(LicenseResultForInvoicing obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (Tag != obj.Tag)
            {
                return false;
            }
            var professional = this as Professional;
            if (professional != null)
            {
                // Tuple.Equals compares the flag and the date with their default equality, giving
                // the same result as the comparer overload for these item types.
                return professional.Status.Equals(((Professional)obj).Status);
            }
            return true;
        }

        public sealed override bool Equals(object obj)
        {
            var other = obj as LicenseResultForInvoicing;
            if (other != null)
            {
                return Equals(other);
            }
            return false;
        }

        /// <summary>
        /// Debugger proxy for PlusCase. Its only field is hidden, so the case shows nothing to
        /// expand.
        /// </summary>
        internal sealed class PlusDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal PlusCase Instance;

            public PlusDebugView(PlusCase instance)
            {
                Instance = instance;
            }
        }

        /// <summary>
        /// Data-less case, reachable only through the FreeOrInvalid singleton.
        /// </summary>
        [Serializable]
        [DebuggerTypeProxy(typeof(FreeOrInvalidDebugView))]
        internal sealed class FreeOrInvalidCase : LicenseResultForInvoicing
        {
            internal FreeOrInvalidCase()
            {
            }
        }

        internal sealed class ProfessionalDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Professional Instance;

            public ProfessionalDebugView(Professional instance)
            {
                Instance = instance;
            }
        }

        internal sealed class FreeOrInvalidDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FreeOrInvalidCase Instance;

            public FreeOrInvalidDebugView(FreeOrInvalidCase instance)
            {
                Instance = instance;
            }
        }

        /// <summary>
        /// Data-less case, reachable only through the Plus singleton.
        /// </summary>
        [Serializable]
        [DebuggerTypeProxy(typeof(PlusDebugView))]
        internal sealed class PlusCase : LicenseResultForInvoicing
        {
            internal PlusCase()
            {
            }
        }

        /// <summary>
        /// The class is public so callers can test for it and read Item, but its constructor is
        /// internal, so instances come from NewProfessional or Create.
        /// </summary>
        [Serializable]
        [DebuggerTypeProxy(typeof(ProfessionalDebugView))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class Professional : LicenseResultForInvoicing
        {
            /// <summary>
            /// Set once at construction and read by the comparison, equality and hashing code in
            /// the base class.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly Tuple<bool, DateTime> Status;

            internal Professional(Tuple<bool, DateTime> status)
            {
                Status = status;
            }

            /// <summary>
            /// Exposes the stored tuple, the same object passed to NewProfessional.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
            public Tuple<bool, DateTime> Item
            {
                get { return Status; }
            }
        }
    }
}
