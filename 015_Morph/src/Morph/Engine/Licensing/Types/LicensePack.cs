/*
 * Holds an immutable record for one license pack: its name, dynamic license type, expiration date
 * and number of users. The constructor sets the four fields, and getter-only properties expose
 * them. Equality and ordering walk the fields in that order using ordinal string, enum, DateTime
 * and integer comparisons. The hash folds all four fields in reverse order.
 */
namespace Morph.Engine.Licensing.Types
{
    using System;
    using System.Collections;
    using System.Diagnostics;
    using Microsoft.FSharp.Core;

    /// <summary>
    /// Marked as an F# record type. The field indices 0 to 3 on the properties match the order
    /// CompareTo and Equals walk.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.RecordType), Serializable]
    public sealed class LicensePack :IEquatable<LicensePack>, 
    IStructuralEquatable, IComparable<LicensePack>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// The name may be null. Comparison, hashing and equality all handle a null name without
        /// throwing.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string packName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal DynamicLicenseType licenseType;
        /// <summary>
        /// Equality and comparison on this field go by DateTime ticks, so two dates with the same
        /// ticks but a different Kind count as equal.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal DateTime expirationDate;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int usersNumber;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string Name
        {
            [DebuggerNonUserCode]
            get
            {
                return this.packName;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public DynamicLicenseType LicenseType
        {
            [DebuggerNonUserCode]
            get
            {
                return this.licenseType;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public DateTime ExpirationDate
        {
            [DebuggerNonUserCode]
            get
            {
                return this.expirationDate;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public int UsersNumber
        {
            [DebuggerNonUserCode]
            get
            {
                return this.usersNumber;
            }
        }

        /// <summary>
        /// Performs no validation. Any name including null, any date, and any user count including
        /// zero or negative are stored as given.
        /// </summary>
        public LicensePack(string name, DynamicLicenseType licenseType, DateTime expirationDate, int usersNumber)
        {
            this.packName = name;
            this.licenseType = licenseType;
            this.expirationDate = expirationDate;
            this.usersNumber = usersNumber;
        }

        public override string ToString()
        {
            // Formats through F#'s printf machinery, using a format string fetched from
            // StringLookup under the same key as the other license records.
            return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<Microsoft.FSharp.Core.FSharpFunc<LicensePack, string>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<LicensePack, string>, Microsoft.FSharp.Core.Unit, string, string, LicensePack>(StringLookup.LookupString(-1667707898))).Invoke(this);
        }

        /// <summary>
        /// Orders lexicographically: name, then license type, then expiration date, then users
        /// number. Names compare by character code, so "B" (66) sorts before "a" (97). A null
        /// argument sorts first, giving 1.
        /// </summary>
        public int CompareTo(LicensePack obj)
        {
            int num;
            if (this != null)
            {
                if (obj == null)
                {
                    return 1;
                }
                // CompareOrdinal treats null as less than any string, so an unnamed pack sorts
                // before any named one.
                num = string.CompareOrdinal(this.packName, obj.packName);
                if (num < 0)
                {
                    return num;
                }
                if (num > 0)
                {
                    return num;
                }
                DynamicLicenseType type1 = this.licenseType;
                DynamicLicenseType type2 = obj.licenseType;
                // Turns the enum comparison into -1, 0 or 1 by subtracting two booleans. If type1
                // is greater, the result is 1 - 0 = 1.
                num = (type1 > type2 ? 1 : 0) - (type1 < type2 ? 1 : 0);
                if (num < 0)
                {
                    return num;
                }
                if (num > 0)
                {
                    return num;
                }
                num = DateTime.Compare(this.expirationDate, obj.expirationDate);
                if (num < 0)
                {
                    return num;
                }
                if (num > 0)
                {
                    return num;
                }
                num = this.usersNumber;
                int num2 = obj.usersNumber;
                // Applies the same boolean subtraction to the user counts, which always gives -1,
                // 0 or 1. Plain num - num2 could overflow, for example int.MinValue minus 1.
                return ((num > num2) ? 1 : 0) - ((num < num2) ? 1 : 0);
            }
            if (obj != null)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Casts without a type check, so another type throws InvalidCastException, while null
        /// yields 1.
        /// </summary>
        public int CompareTo(object obj)
        {
            return this.CompareTo((LicensePack) obj);
        }

        /// <summary>
        /// Compares every field directly, with the same primitives and order as
        /// CompareTo(LicensePack).
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            int num;
            LicensePack pack = (LicensePack)obj;
            if (this != null)
            {
                if (((LicensePack)obj) == null)
                {
                    return 1;
                }
                num = string.CompareOrdinal(this.packName, pack.packName);
                if (num < 0)
                {
                    return num;
                }
                if (num > 0)
                {
                    return num;
                }
                DynamicLicenseType type1 = this.licenseType;
                DynamicLicenseType type2 = pack.licenseType;
                num = (type1 > type2 ? 1 : 0) - (type1 < type2 ? 1 : 0);
                if (num < 0)
                {
                    return num;
                }
                if (num > 0)
                {
                    return num;
                }
                num = DateTime.Compare(this.expirationDate, pack.expirationDate);
                if (num < 0)
                {
                    return num;
                }
                if (num > 0)
                {
                    return num;
                }
                num = this.usersNumber;
                int num2 = pack.usersNumber;
                return ((num > num2) ? 1 : 0) - ((num < num2) ? 1 : 0);
            }
            if (((LicensePack)obj) != null)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Folds in reverse field order: usersNumber, expirationDate, licenseType, then name. With
        /// usersNumber 3, num becomes the constant plus 3. That value, shifted left by 6 and right
        /// by 2, is then mixed into the date step.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int num = 0;
                num = -1640531527 + (this.usersNumber + ((num << 6) + (num >> 2)));
                // The DateTime is hashed through the supplied comparer. The enum goes in as its
                // integer value.
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<DateTime>(comp, this.expirationDate) + ((num << 6) + (num >> 2)));
                num = -1640531527 + ((int)this.licenseType + ((num << 6) + (num >> 2)));
                string str = this.packName;
                // A null name contributes 0 instead of calling GetHashCode on null.
                int num2 = -1640531527 + (((str == null) ? 0 : str.GetHashCode()) + ((num << 6) + (num >> 2)));
                return num2;
            }
            return 0;
        }

        public override int GetHashCode()
        {
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Checks name, type, date and users in order and returns false at the first difference.
        /// string.Equals here is the static form, so two null names count as equal.
        /// </summary>
        public bool Equals(LicensePack obj, IEqualityComparer comp)
        {
            bool flag;
            if (this != null)
            {
                if (obj == null)
                {
                    return false;
                }
                if (!string.Equals(this.packName, obj.packName))
                {
                    return false;
                }
                if (this.licenseType != obj.licenseType)
                {
                    return false;
                }
                if (!DateTime.Equals(this.expirationDate, obj.expirationDate))
                {
                    return false;
                }
                flag = this.usersNumber == obj.usersNumber;
            }
            else
            {
                flag = obj == null;
            }
            return flag;
        }

        /// <summary>
        /// Returns false for null or a non-LicensePack argument instead of throwing.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            LicensePack pack = obj as LicensePack;
            if (pack != null)
            {
                return this.Equals(pack, comp);
            }
            return false;
        }

        /// <summary>
        /// Makes the same checks as the comparer overload, since no field needs a comparer.
        /// </summary>
        public bool Equals(LicensePack obj)
        {
            bool flag;
            if (this != null)
            {
                if (obj == null)
                {
                    return false;
                }
                if (!string.Equals(this.packName, obj.packName))
                {
                    return false;
                }
                if (this.licenseType != obj.licenseType)
                {
                    return false;
                }
                if (!DateTime.Equals(this.expirationDate, obj.expirationDate))
                {
                    return false;
                }
                flag = this.usersNumber == obj.usersNumber;
            }
            else
            {
                flag = obj == null;
            }
            return flag;
        }

        /// <summary>
        /// The type check uses as, so null or another type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            LicensePack pack = obj as LicensePack;
            if (pack != null)
            {
                return this.Equals(pack);
            }
            return false;
        }
    }
}
