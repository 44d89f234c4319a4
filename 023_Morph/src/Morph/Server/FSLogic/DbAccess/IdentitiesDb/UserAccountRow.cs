/*
 * Holds one user account as a mutable F# record of sixteen values, each kept in an internal field
 * and exposed through a get/set property. It can be built in one step through the full
 * constructor, or empty and then filled through the setters. Equality, hashing and ordering are
 * structural. Each compare or equality method checks the leading fields itself and hands the rest
 * to RowComparisonHelpers. The overloads that take an IComparer or IEqualityComparer pass that
 * comparer down, so the caller decides how the nested option values are compared.
 */
namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    using AuthorizationStateMachines;
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Core;
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// CLIMutable adds the public parameterless constructor and setters, so code that builds
    /// objects by reflection can create a row and fill it property by property. RecordType marks
    /// the class as an F# record, so F# code treats it with record semantics.
    /// </summary>
    [Serializable, CLIMutable, CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class UserAccountRow : IEquatable<UserAccountRow>, IStructuralEquatable, IComparable<UserAccountRow>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Each backing field is internal rather than private, so other types in the same assembly
        /// can read it directly without going through the property.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string id;
        /// <summary>
        /// The index in each CompilationMapping Field attribute, 0 through 15, gives the field's
        /// position in the record. It matches the order of the full constructor's parameters.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string Id
        {
            [DebuggerNonUserCode]
            get
            {
                return this.id;
            }
            [DebuggerNonUserCode]
            set
            {
                this.id = value;
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<string> fullName;
        /// <summary>
        /// FSharpOption values stand for optional columns. None is represented as null at runtime,
        /// so a C# caller should test for null or use the option helpers before reading Value.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public FSharpOption<string> FullName
        {
            [DebuggerNonUserCode]
            get
            {
                return this.fullName;
            }
            [DebuggerNonUserCode]
            set
            {
                this.fullName = value;
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string userName;
        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public string UserName
        {
            [DebuggerNonUserCode]
            get
            {
                return this.userName;
            }
            [DebuggerNonUserCode]
            set
            {
                this.userName = value;
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<string> email;
        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public FSharpOption<string> Email
        {
            [DebuggerNonUserCode]
            get
            {
                return this.email;
            }
            [DebuggerNonUserCode]
            set
            {
                this.email = value;
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<string> emailNormalized;
        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public FSharpOption<string> EmailNormalized
        {
            [DebuggerNonUserCode]
            get
            {
                return this.emailNormalized;
            }
            [DebuggerNonUserCode]
            set
            {
                this.emailNormalized = value;
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string state;
        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public string State
        {
            [DebuggerNonUserCode]
            get
            {
                return this.state;
            }
            [DebuggerNonUserCode]
            set
            {
                this.state = value;
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<long> lastSignin;
        /// <summary>
        /// Optional numeric value. Some 0 and None are different values, and the equality methods
        /// treat them as unequal.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 6)]
        public FSharpOption<long> LastSignin
        {
            [DebuggerNonUserCode]
            get
            {
                return this.lastSignin;
            }
            [DebuggerNonUserCode]
            set
            {
                this.lastSignin = value;
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string userNameNormalized;
        [CompilationMapping(SourceConstructFlags.Field, 7)]
        public string UserNameNormalized
        {
            [DebuggerNonUserCode]
            get
            {
                return this.userNameNormalized;
            }
            [DebuggerNonUserCode]
            set
            {
                this.userNameNormalized = value;
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<string> notes;
        [CompilationMapping(SourceConstructFlags.Field, 8)]
        public FSharpOption<string> Notes
        {
            [DebuggerNonUserCode]
            get
            {
                return this.notes;
            }
            [DebuggerNonUserCode]
            set
            {
                this.notes = value;
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string rowVersion;
        [CompilationMapping(SourceConstructFlags.Field, 9)]
        public string RowVersion
        {
            [DebuggerNonUserCode]
            get
            {
                return this.rowVersion;
            }
            [DebuggerNonUserCode]
            set
            {
                this.rowVersion = value;
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string documentRev;
        [CompilationMapping(SourceConstructFlags.Field, 10)]
        public string DocumentRev
        {
            [DebuggerNonUserCode]
            get
            {
                return this.documentRev;
            }
            [DebuggerNonUserCode]
            set
            {
                this.documentRev = value;
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal long lastUpdated;
        /// <summary>
        /// A plain long, not an option, so a row built with the parameterless constructor holds 0
        /// here rather than a missing value.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 11)]
        public long LastUpdated
        {
            [DebuggerNonUserCode]
            get
            {
                return this.lastUpdated;
            }
            [DebuggerNonUserCode]
            set
            {
                this.lastUpdated = value;
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string searchLookup;
        [CompilationMapping(SourceConstructFlags.Field, 12)]
        public string SearchLookup
        {
            [DebuggerNonUserCode]
            get
            {
                return this.searchLookup;
            }
            [DebuggerNonUserCode]
            set
            {
                this.searchLookup = value;
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string signature;
        [CompilationMapping(SourceConstructFlags.Field, 13)]
        public string Signature
        {
            [DebuggerNonUserCode]
            get
            {
                return this.signature;
            }
            [DebuggerNonUserCode]
            set
            {
                this.signature = value;
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<string> identityProviders;
        [CompilationMapping(SourceConstructFlags.Field, 14)]
        public FSharpOption<string> IdentityProviders
        {
            [DebuggerNonUserCode]
            get
            {
                return this.identityProviders;
            }
            [DebuggerNonUserCode]
            set
            {
                this.identityProviders = value;
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string permissionsXml;
        [CompilationMapping(SourceConstructFlags.Field, 15)]
        public string PermissionsXml
        {
            [DebuggerNonUserCode]
            get
            {
                return this.permissionsXml;
            }
            [DebuggerNonUserCode]
            set
            {
                this.permissionsXml = value;
            }
        }

        /// <summary>
        /// DynamicDependency tells the trimmer to keep all public and non-public fields and
        /// properties of this type whenever this constructor is kept. Code that reads members by
        /// reflection then still finds them.
        /// </summary>
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(UserAccountRow))]
        public UserAccountRow(string id, FSharpOption<string> fullName, string userName, FSharpOption<string> email, FSharpOption<string> emailNormalized, string state, FSharpOption<long> lastSignin, string userNameNormalized, FSharpOption<string> notes, string rowVersion, string documentRev, long lastUpdated, string searchLookup, string signature, FSharpOption<string> identityProviders, string permissionsXml)
        {
            this.id = id;
            this.fullName = fullName;
            this.userName = userName;
            this.email = email;
            this.emailNormalized = emailNormalized;
            this.state = state;
            this.lastSignin = lastSignin;
            this.userNameNormalized = userNameNormalized;
            this.notes = notes;
            this.rowVersion = rowVersion;
            this.documentRev = documentRev;
            this.lastUpdated = lastUpdated;
            this.searchLookup = searchLookup;
            this.signature = signature;
            this.identityProviders = identityProviders;
            this.permissionsXml = permissionsXml;
        }

        /// <summary>
        /// Leaves every field at its default: string fields and option fields are null, which for
        /// options means None, and lastUpdated is 0. Callers are expected to set the required
        /// properties afterwards.
        /// </summary>
        public UserAccountRow()
        {
        }

        /// <summary>
        /// The "%+A" format prints the record structurally, with field names, by going through the
        /// F# printf machinery. It is meant for diagnostics, not as a stable storage format.
        /// </summary>
        public override string ToString() => 
            ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<UserAccountRow, string>>(new PrintfFormat<FSharpFunc<UserAccountRow, string>, Unit, string, string, UserAccountRow>("%+A")).Invoke(this);

        /// <summary>
        /// Orders rows field by field and stops at the first difference. For example, ids "a" and
        /// "b" give a negative result from the ordinal compare, and no later field is looked at.
        /// </summary>
        public int CompareTo(UserAccountRow obj)
        {
            // Any row sorts after null, so a list that contains nulls puts them first.
            if (obj == null)
            {
                return 1;
            }

            // Ordinal compares by UTF-16 code unit and ignores culture, so "B" sorts before "a".
            int result = string.CompareOrdinal(this.id, obj.id);
            if (result != 0)
            {
                return result;
            }

            // The F# generic comparer orders None before any Some value. Two Some values are
            // ordered by comparing the strings inside them.
            result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(LanguagePrimitives.GenericComparer, this.fullName, obj.fullName);
            if (result != 0)
            {
                return result;
            }

            // The remaining fields are compared by the helper, which receives both rows and a null
            // extra argument.
            return RowComparisonHelpers.CompareRemainingFields(this, obj, null);
        }

        /// <summary>
        /// The cast throws InvalidCastException when obj is some other type. A null obj casts to
        /// null and returns 1 through the typed overload.
        /// </summary>
        public int CompareTo(object obj) => this.CompareTo((UserAccountRow)obj);

        /// <summary>
        /// Matches the typed CompareTo except that the caller's comparer, not the generic F# one,
        /// orders fullName and the fields the helper compares.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            UserAccountRow other = (UserAccountRow)obj;
            if (other == null)
            {
                return 1;
            }

            int result = string.CompareOrdinal(this.id, other.id);
            if (result != 0)
            {
                return result;
            }

            result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, this.fullName, other.fullName);
            if (result != 0)
            {
                return result;
            }

            // The same comparer is passed on to the helper, so the fields it compares use the
            // caller's comparer as well.
            return RowComparisonHelpers.CompareRemainingFieldsWithComparer(comp, this, other, null);
        }

        /// <summary>
        /// The hash is built entirely by the helper from the given comparer. Rows that compare
        /// equal under that same comparer should then produce the same hash.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp) => RowComparisonHelpers.HashFields(comp, this, null);

        /// <summary>
        /// Uses the F# generic equality comparer, which ties this hash to the structural equality
        /// used by the Equals overloads.
        /// </summary>
        public override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// Returns false for a null argument. Otherwise it checks the fields in a fixed order and
        /// short-circuits on the first mismatch.
        /// </summary>
        public bool Equals(UserAccountRow obj, IEqualityComparer comp)
        {
            if (obj == null)
            {
                return false;
            }

            // string.Equals is ordinal and case-sensitive, so "Admin" and "admin" count as
            // different user names or states even though normalized copies are also stored.
            return string.Equals(this.id, obj.id)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, this.fullName, obj.fullName)
                && string.Equals(this.userName, obj.userName)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, this.email, obj.email)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, this.emailNormalized, obj.emailNormalized)
                && string.Equals(this.state, obj.state)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<long>>(comp, this.lastSignin, obj.lastSignin)
                && RowComparisonHelpers.EqualsRemainingFieldsWithComparer(this, obj, comp, null);
        }

        /// <summary>
        /// The as-cast yields null for null or for any other type, so both cases return false
        /// instead of throwing.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            UserAccountRow other = obj as UserAccountRow;
            return other != null && this.Equals(other, comp);
        }

        /// <summary>
        /// Uses F# equivalence-relation equality for the option fields, in which two None values
        /// are equal. The remaining fields are compared by the helper.
        /// </summary>
        public bool Equals(UserAccountRow obj)
        {
            if (obj == null)
            {
                return false;
            }

            // The cheap string and option checks run before the helper call, so rows that differ
            // early skip comparing the larger fields.
            return string.Equals(this.id, obj.id)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(this.fullName, obj.fullName)
                && string.Equals(this.userName, obj.userName)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(this.email, obj.email)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(this.emailNormalized, obj.emailNormalized)
                && string.Equals(this.state, obj.state)
                && RowComparisonHelpers.EqualsRemainingFields(this, obj, null);
        }

        /// <summary>
        /// Object-level equality routes through the typed overload, which keeps it consistent with
        /// IEquatable&lt;UserAccountRow&gt;.Equals for use in dictionaries and sets.
        /// </summary>
        public override bool Equals(object obj)
        {
            UserAccountRow other = obj as UserAccountRow;
            return other != null && this.Equals(other);
        }
    }
}
