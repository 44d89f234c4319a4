/*
 * Holds the public part of a license's features: a desktop scheduler flag and optional server
 * features, where null is F#'s None. Instances are immutable once constructed. Ordering compares
 * the flag first, then the server feature option using F#'s generic comparison. Equality and
 * hashing cover the same two fields. FromFeatureSet projects a LicenseFeatures down to these two
 * fields, and FreeLicense returns the value with both turned off.
 */
namespace Morph.Engine.Licensing.Types
{
    using System;
    using System.Collections;
    using System.Diagnostics;
    using Microsoft.FSharp.Core;

    /// <summary>
    /// Marked as an F# record type. The field indices on the properties give the comparison order,
    /// with the flag before the option.
    /// </summary>
    [Serializable, CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class LicensePublicFeatures : IEquatable<LicensePublicFeatures>, 
    IStructuralEquatable, IComparable<LicensePublicFeatures>, 
    IComparable, IStructuralComparable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal bool desktopScheduler;
        /// <summary>
        /// Null stands for None, which is how the free license carries no server features. The F#
        /// generic comparison, equality and hashing calls below accept it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<ServerFeatures> serverFeatures;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public bool DesktopScheduler
        {
            [DebuggerNonUserCode]
            get
            {
                return this.desktopScheduler;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public FSharpOption<ServerFeatures> ServerFeatures
        {
            [DebuggerNonUserCode]
            get
            {
                return this.serverFeatures;
            }
        }

        /// <summary>
        /// Stores both values as given. Passing null for serverFeatures means None.
        /// </summary>
        public LicensePublicFeatures(bool desktopScheduler, FSharpOption<ServerFeatures> serverFeatures)
        {
            this.desktopScheduler = desktopScheduler;
            this.serverFeatures = serverFeatures;
        }

        public override string ToString()
        {
            return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<Microsoft.FSharp.Core.FSharpFunc<LicensePublicFeatures, string>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<LicensePublicFeatures, string>, Microsoft.FSharp.Core.Unit, string, string, LicensePublicFeatures>(StringLookup.LookupString(-1667707898))).Invoke(this);
        }

        /// <summary>
        /// For desktopScheduler, false sorts before true. The options are compared only when the
        /// flags match, and F#'s generic comparison orders None before any Some.
        /// </summary>
        public int CompareTo(LicensePublicFeatures obj)
        {
            if (this != null)
            {
                if (obj == null)
                {
                    return 1;
                }
                bool flag1 = this.desktopScheduler;
                bool flag2 = obj.desktopScheduler;
                int num = (flag1 ? 1 : 0) - (flag2 ? 1 : 0);
                if (num < 0)
                {
                    return num;
                }
                if (num > 0)
                {
                    return num;
                }
                IComparer comp = LanguagePrimitives.GenericComparer;
                FSharpOption<ServerFeatures> objA = this.serverFeatures;
                FSharpOption<ServerFeatures> objB = obj.serverFeatures;
                // When both options are Some, F#'s generic comparison compares the ServerFeatures
                // values inside them.
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<ServerFeatures>>(comp, objA, objB);
            }
            if (obj != null)
            {
                return -1;
            }
            return 0;
        }

        public int CompareTo(object obj)
        {
            return this.CompareTo((LicensePublicFeatures) obj);
        }

        /// <summary>
        /// Works like CompareTo(LicensePublicFeatures), but passes the caller's comparer into the
        /// option comparison.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            int num;
            LicensePublicFeatures features = (LicensePublicFeatures) obj;
            if (this != null)
            {
                if (((LicensePublicFeatures)obj) == null)
                {
                    return 1;
                }
                bool flag1 = this.desktopScheduler;
                bool flag2 = features.desktopScheduler;
                num = (flag1 ? 1 : 0) - (flag2 ? 1 : 0);
                if (num < 0)
                {
                    return num;
                }
                if (num > 0)
                {
                    return num;
                }
                FSharpOption<ServerFeatures> objA = this.serverFeatures;
                FSharpOption<ServerFeatures> objB = features.serverFeatures;
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<ServerFeatures>>(comp, objA, objB);
            }
            if (((LicensePublicFeatures)obj) != null)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Hashes serverFeatures first, starting from num 0, then folds in desktopScheduler as 0 or
        /// 1. Each step adds the running value shifted left by 6 and right by 2, plus a fixed
        /// constant.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int num = 0;
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<ServerFeatures>>(comp, this.serverFeatures) + ((num << 6) + (num >> 2)));
                return (-1640531527 + ((this.desktopScheduler ? 1 : 0) + ((num << 6) + (num >> 2))));
            }
            return 0;
        }

        public override int GetHashCode()
        {
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Compares the flag first, then hands both options to F#'s generic equality with the
        /// supplied comparer.
        /// </summary>
        public bool Equals(LicensePublicFeatures obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                if (obj == null)
                {
                    return false;
                }
                if (this.desktopScheduler != obj.desktopScheduler)
                {
                    return false;
                }
                FSharpOption<ServerFeatures> objA = this.serverFeatures;
                FSharpOption<ServerFeatures> objB = obj.serverFeatures;
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<ServerFeatures>>(comp, objA, objB);
            }
            return (obj == null);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            LicensePublicFeatures features = obj as LicensePublicFeatures;
            if (features != null)
            {
                return this.Equals(features, comp);
            }
            return false;
        }

        /// <summary>
        /// Copies only desktopScheduler and serverFeatures from a LicenseFeatures into a new public
        /// record by reading its internal fields. The option reference is passed on as is, so both
        /// records share the same option object.
        /// </summary>
        internal static LicensePublicFeatures FromFeatureSet(LicenseFeatures features)
        {
            return new LicensePublicFeatures(features.desktopScheduler, features.serverFeatures);
        }

        /// <summary>
        /// Returns a new record with the scheduler off and no server features, the same values
        /// LicenseInfo.FreeLicense builds inline.
        /// </summary>
        public static LicensePublicFeatures FreeLicense()
        {
            return new LicensePublicFeatures(false, null);
        }

        /// <summary>
        /// Makes the same checks as the comparer overload, but compares the options with F#'s
        /// equivalence-relation generic equality instead of a caller-supplied comparer.
        /// </summary>
        public bool Equals(LicensePublicFeatures obj)
        {
            if (this != null)
            {
                if (obj == null)
                {
                    return false;
                }
                if (this.desktopScheduler != obj.desktopScheduler)
                {
                    return false;
                }
                FSharpOption<ServerFeatures> objA = this.serverFeatures;
                FSharpOption<ServerFeatures> objB = obj.serverFeatures;
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<ServerFeatures>>(objA, objB);
            }
            return (obj == null);
        }

        /// <summary>
        /// The type check uses as, so null or another type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            LicensePublicFeatures features = obj as LicensePublicFeatures;
            if (features != null)
            {
                return this.Equals(features);
            }
            return false;
        }
    }
}
