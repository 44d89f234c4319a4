/*
 * Holds an immutable license record made of four parts: customer data, license details, the public
 * feature set and a demo flag. The constructor sets all four fields, and getter-only properties
 * expose them. Equality, hashing and ordering are structural. Each one walks the four fields and
 * hands the nested records to their own Equals, GetHashCode or CompareTo, so two separately built
 * instances with matching contents compare as equal. FreeLicense builds a fixed default with empty
 * customer strings and LicenseDetails.Free.
 */
namespace Morph.Engine.Licensing.Types
{
    using System;
    using System.Collections;
    using System.Diagnostics;
    using Microsoft.FSharp.Core;

    /// <summary>
    /// Marked as an F# record type. The field indices 0 to 3 on the properties give the order that
    /// CompareTo and Equals walk.
    /// </summary>
    [Serializable, CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class LicenseInfo : IEquatable<LicenseInfo>, 
    IStructuralEquatable, IComparable<LicenseInfo>, 
    IComparable, IStructuralComparable
    {
        /// <summary>
        /// The backing fields are internal, so the equality and comparison code reads the other
        /// instance's fields directly. Nothing in this class writes them after construction.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal CustomerInfo customerInfo;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Morph.Engine.Licensing.Types.LicenseDetails licenseDetails;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal LicensePublicFeatures licenseFeatures;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal bool isDemoLicense;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public CustomerInfo CustomerInfo
        {
            [DebuggerNonUserCode]
            get
            {
                return this.customerInfo;
            }
        }
        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public Morph.Engine.Licensing.Types.LicenseDetails LicenseDetails
        {
            [DebuggerNonUserCode]
            get
            {
                return this.licenseDetails;
            }
        }
        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public LicensePublicFeatures LicenseFeatures
        {
            [DebuggerNonUserCode]
            get
            {
                return this.licenseFeatures;
            }
        }
        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public bool IsDemoLicense
        {
            [DebuggerNonUserCode]
            get
            {
                return this.isDemoLicense;
            }
        }

        /// <summary>
        /// Stores the arguments as given, with no null checks. A null customerInfo, licenseDetails
        /// or licenseFeatures would make the comparison, hashing and equality methods throw when
        /// they call through it.
        /// </summary>
        public LicenseInfo(CustomerInfo customerInfo, Morph.Engine.Licensing.Types.LicenseDetails licenseDetails, LicensePublicFeatures licenseFeatures, bool isDemoLicense)
        {
            this.customerInfo = customerInfo;
            this.licenseDetails = licenseDetails;
            this.licenseFeatures = licenseFeatures;
            this.isDemoLicense = isDemoLicense;
        }

        public override string ToString()
        {
            // Formats the whole record with F#'s printf machinery. The format string comes from
            // StringLookup by key, and the resulting function is applied to this instance.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<LicenseInfo, string>>(new PrintfFormat<FSharpFunc<LicenseInfo, string>, Unit, string, string, LicenseInfo>(StringLookup.LookupString(-1667707898))).Invoke(this);
        }

        /// <summary>
        /// Orders lexicographically: customerInfo, then licenseDetails, then licenseFeatures, then
        /// isDemoLicense. The first field that differs decides, and later fields are never looked
        /// at. A null argument sorts before any instance, so the result is 1.
        /// </summary>
        public int CompareTo(LicenseInfo obj)
        {
            int num;
            if (this != null)
            {
                if (obj == null)
                {
                    return 1;
                }
                // Nested records are compared with F#'s generic comparer, the default comparer for
                // structural record comparison.
                IComparer genericComparer = LanguagePrimitives.GenericComparer;
                num = this.customerInfo.CompareTo(obj.customerInfo, genericComparer);
                if (num < 0)
                {
                    return num;
                }
                if (num > 0)
                {
                    return num;
                }
                genericComparer = LanguagePrimitives.GenericComparer;
                num = this.licenseDetails.CompareTo(obj.licenseDetails, genericComparer);
                if (num < 0)
                {
                    return num;
                }
                if (num > 0)
                {
                    return num;
                }
                genericComparer = LanguagePrimitives.GenericComparer;
                num = this.licenseFeatures.CompareTo(obj.licenseFeatures, genericComparer);
                if (num < 0)
                {
                    return num;
                }
                if (num > 0)
                {
                    return num;
                }
                // Booleans become 0 or 1, so false sorts before true. A demo license compared with
                // an otherwise equal non-demo one gives 1 - 0 = 1.
                return (this.isDemoLicense ? 1 : 0) - (obj.isDemoLicense ? 1 : 0);
            }
            if (obj != null)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Casts without a type check, so an argument of another type throws InvalidCastException.
        /// Null casts to null and yields 1.
        /// </summary>
        public int CompareTo(object obj)
        {
            return this.CompareTo((LicenseInfo) obj);
        }

        /// <summary>
        /// Uses the same field order as CompareTo(LicenseInfo), but passes the caller's comparer
        /// down to each nested record instead of the generic one.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            int num;
            LicenseInfo info = (LicenseInfo) obj;
            if (this != null)
            {
                if (((LicenseInfo)obj) == null)
                {
                    return 1;
                }
                IComparer genericComparer = comp;
                num = this.customerInfo.CompareTo(info.customerInfo, genericComparer);
                if (num < 0)
                {
                    return num;
                }
                if (num > 0)
                {
                    return num;
                }
                num = this.licenseDetails.CompareTo(info.licenseDetails, genericComparer);
                if (num < 0)
                {
                    return num;
                }
                if (num > 0)
                {
                    return num;
                }
                num = this.licenseFeatures.CompareTo(info.licenseFeatures, genericComparer);
                if (num < 0)
                {
                    return num;
                }
                if (num > 0)
                {
                    return num;
                }
                return (this.isDemoLicense ? 1 : 0) - (info.isDemoLicense ? 1 : 0);
            }
            if (((LicenseInfo)obj) != null)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Folds the fields into one hash in reverse declaration order: isDemoLicense,
        /// licenseFeatures, licenseDetails, customerInfo. Each step adds the field's hash, the
        /// running value shifted left by 6 and right by 2, and a fixed constant. Because of the
        /// shifting, swapping two field values changes the result.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int num = 0;
                // With num still 0, this first step yields the constant plus 1 for a demo license
                // and the constant plus 0 otherwise.
                num = -1640531527 + ((this.isDemoLicense ? 1 : 0) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (this.licenseFeatures.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (this.licenseDetails.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                return (-1640531527 + (this.customerInfo.GetHashCode(comp) + ((num << 6) + (num >> 2))));
            }
            return 0;
        }

        /// <summary>
        /// Delegates to the comparer overload with F#'s generic equality comparer.
        /// </summary>
        public override int GetHashCode()
        {
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Checks the fields in the same order as comparison and stops at the first mismatch.
        /// Nested records receive the supplied comparer.
        /// </summary>
        public bool Equals(LicenseInfo obj, IEqualityComparer comp)
        {
            bool flag;
            if (this != null)
            {
                if (obj == null)
                {
                    return false;
                }
                if (!this.customerInfo.Equals(obj.customerInfo, comp))
                {
                    return false;
                }
                if (!this.licenseDetails.Equals(obj.licenseDetails, comp))
                {
                    return false;
                }
                if (!this.licenseFeatures.Equals(obj.licenseFeatures, comp))
                {
                    return false;
                }
                flag = this.isDemoLicense == obj.isDemoLicense;
            }
            else
            {
                flag = obj == null;
            }
            return flag;
        }

        /// <summary>
        /// Returns false when obj is null or not a LicenseInfo, rather than throwing as the
        /// CompareTo(object) overloads do.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            LicenseInfo info = obj as LicenseInfo;
            if (info != null)
            {
                return this.Equals(info, comp);
            }
            return false;
        }

        /// <summary>
        /// Builds a new record on each call. It has three empty customer strings with false,
        /// LicenseDetails.Free, no desktop scheduler, no server features (null is F#'s None) and
        /// isDemoLicense false. The features part holds the same values as
        /// LicensePublicFeatures.FreeLicense but is constructed inline.
        /// </summary>
        public static LicenseInfo FreeLicense()
        {
            return new LicenseInfo(new CustomerInfo(string.Empty, string.Empty, string.Empty, false), Morph.Engine.Licensing.Types.LicenseDetails.Free, new LicensePublicFeatures(false, null), false);
        }
   
        /// <summary>
        /// Makes the same checks as the comparer overload, except that the nested records use their
        /// own default Equals.
        /// </summary>
        public bool Equals(LicenseInfo obj)
        {
            bool flag;
            if (this != null)
            {
                if (obj == null)
                {
                    return false;
                }
                if (!this.customerInfo.Equals(obj.customerInfo))
                {
                    return false;
                }
                if (!this.licenseDetails.Equals(obj.licenseDetails))
                {
                    return false;
                }
                if (!this.licenseFeatures.Equals(obj.licenseFeatures))
                {
                    return false;
                }
                flag = this.isDemoLicense == obj.isDemoLicense;
            }
            else
            {
                flag = obj == null;
            }
            return flag;
        }

        /// <summary>
        /// The type check uses as, so null or an object of another type gives false instead of an
        /// exception.
        /// </summary>
        public override bool Equals(object obj)
        {
            LicenseInfo info = obj as LicenseInfo;
            if (info != null)
            {
                return this.Equals(info);
            }
            return false;
        }
    }
}
