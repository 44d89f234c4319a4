/*
 * Defines two record types for user data: one holds a user's sign-in and password state, and the
 * other is a flat form of a user account made of strings, optional values and dates. Both expose
 * their fields only through getter properties filled by one constructor that assigns each
 * argument. Both implement F# structural equality, hashing and ordering. The comparisons walk the
 * fields in declaration order, test a few fields inline and hand the rest to
 * EntityComparison.StructuralHelpers. ToString renders either record with F# "%+A" formatting.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.IdentitiesEntities
{
    /// <summary>
    /// Record of nine fields, indexed 0 to 8 by CompilationMapping, pairing a UserId with its
    /// password hash, failed-logon count, optional timestamps and a validation state; equality and
    /// ordering are delegated almost entirely to EntityComparison.StructuralHelpers.
    /// </summary>
    [Serializable]
    [RequireQualifiedAccess]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class IntIdentityEntity : IEquatable<IntIdentityEntity>, IStructuralEquatable, IComparable<IntIdentityEntity>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Backing fields are hidden from the debugger so that it shows the matching properties
        /// instead; being internal, they are writable from anywhere in the assembly.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal UserId userId;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string passwordHash;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int badLogonCount;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<DateTime> lastPasswordSet;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<UserAccountRef> lastPasswordSetBy;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<DateTime> accountLockoutTime;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<DateTime> lastSignin;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<DateTime> lastFailedSigninAttempt;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal UserLoginValidatableState state;

        /// <summary>
        /// The Field index gives the record's field order as seen by F# reflection and structured
        /// printing, so it must stay aligned with the constructor's parameter order.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public UserId UserId { get { return userId; } }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string PasswordHash { get { return passwordHash; } }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public int BadLogonCount { get { return badLogonCount; } }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public FSharpOption<DateTime> LastPasswordSet { get { return lastPasswordSet; } }

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public FSharpOption<UserAccountRef> LastPasswordSetBy { get { return lastPasswordSetBy; } }

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public FSharpOption<DateTime> AccountLockoutTime { get { return accountLockoutTime; } }

        [CompilationMapping(SourceConstructFlags.Field, 6)]
        public FSharpOption<DateTime> LastSignin { get { return lastSignin; } }

        [CompilationMapping(SourceConstructFlags.Field, 7)]
        public FSharpOption<DateTime> LastFailedSigninAttempt { get { return lastFailedSigninAttempt; } }

        [CompilationMapping(SourceConstructFlags.Field, 8)]
        public UserLoginValidatableState State { get { return state; } }

        /// <summary>
        /// Arguments are stored exactly as given, with no validation, so a null passwordHash or a
        /// negative badLogonCount is accepted.
        /// </summary>
        public IntIdentityEntity(UserId userId, string passwordHash, int badLogonCount, FSharpOption<DateTime> lastPasswordSet, FSharpOption<UserAccountRef> lastPasswordSetBy, FSharpOption<DateTime> accountLockoutTime, FSharpOption<DateTime> lastSignin, FSharpOption<DateTime> lastFailedSigninAttempt, UserLoginValidatableState state)
        {
            this.userId = userId;
            this.passwordHash = passwordHash;
            this.badLogonCount = badLogonCount;
            this.lastPasswordSet = lastPasswordSet;
            this.lastPasswordSetBy = lastPasswordSetBy;
            this.accountLockoutTime = accountLockoutTime;
            this.lastSignin = lastSignin;
            this.lastFailedSigninAttempt = lastFailedSigninAttempt;
            this.state = state;
        }

        public override string ToString()
        {
            // A new format object is built on every call and applied to this instance, giving F#
            // structured text that names each field and its value.
            var format = new PrintfFormat<FSharpFunc<IntIdentityEntity, string>, Unit, string, string, IntIdentityEntity>("%+A");
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<IntIdentityEntity, string>>(format).Invoke(this);
        }

        public int CompareTo(IntIdentityEntity obj)
        {
            // A null argument returns 1, so any instance sorts after null.
            if (obj == null)
                return 1;
            // The null third argument is passed unchanged to the helper, which compares the
            // remaining fields in order.
            return EntityComparison.StructuralHelpers.CompareIntIdentity(this, obj, null);
        }

        public int CompareTo(object obj)
        {
            // The cast throws InvalidCastException for an object of another type; a null argument
            // passes the cast and falls into the null check above, giving 1.
            return CompareTo((IntIdentityEntity)obj);
        }

        public int CompareTo(object obj, IComparer comp)
        {
            // Same cast rule as above, but the caller's comparer is handed on so nested values are
            // ordered by it rather than by the default generic comparer.
            var other = (IntIdentityEntity)obj;
            if (other == null)
                return 1;
            return EntityComparison.StructuralHelpers.CompareIntIdentityWith(comp, this, other, null);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            // The supplied comparer is passed to the helper, which combines the field hashes.
            return EntityComparison.StructuralHelpers.HashIntIdentity(comp, this, null);
        }

        public override int GetHashCode()
        {
            // The parameterless hash uses F#'s generic equality comparer, the same default the
            // parameterless Equals path relies on.
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            // An object of another type, or null, yields false rather than throwing, unlike the
            // CompareTo overloads.
            var other = obj as IntIdentityEntity;
            if (other == null)
                return false;
            // UserId is checked first with the caller's comparer, so a mismatch ends the test
            // before the helper looks at the remaining eight fields.
            if (!userId.Equals(other.userId, comp))
                return false;
            return EntityComparison.StructuralHelpers.EqualsIntIdentityRestWith(this, other, comp, null);
        }

        public bool Equals(IntIdentityEntity obj)
        {
            // The argument goes straight to the helper without a local null check, so null
            // handling for this overload rests on that helper.
            return EntityComparison.StructuralHelpers.EqualsIntIdentity(this, obj, null);
        }

        public override bool Equals(object obj)
        {
            var other = obj as IntIdentityEntity;
            // Routes typed matches to the IEquatable overload; anything else is unequal.
            if (other != null)
                return Equals(other);
            return false;
        }
    }

    /// <summary>
    /// Record of sixteen fields, indexed 0 to 15, in which account state, permissions and provider
    /// lists are carried as plain or optional strings, and row version, document revision,
    /// lastUpdated and signature travel with the account data.
    /// </summary>
    [Serializable]
    [RequireQualifiedAccess]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class UserAccountEntityNativeRepresentation : IEquatable<UserAccountEntityNativeRepresentation>, IStructuralEquatable, IComparable<UserAccountEntityNativeRepresentation>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Internal backing fields behind the getters below; properties and constructor parameters
        /// follow this same field order.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string id;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<string> fullName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string userName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<string> email;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<string> emailNormalized;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string state;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<DateTime> lastSignin;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string userNameNormalized;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<string> notes;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string rowVersion;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string documentRev;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal DateTime lastUpdated;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string searchLookup;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string signature;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<string> identityProviders;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string permissionsXml;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string Id { get { return id; } }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public FSharpOption<string> FullName { get { return fullName; } }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public string UserName { get { return userName; } }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public FSharpOption<string> Email { get { return email; } }

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public FSharpOption<string> EmailNormalized { get { return emailNormalized; } }

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public string State { get { return state; } }

        [CompilationMapping(SourceConstructFlags.Field, 6)]
        public FSharpOption<DateTime> LastSignin { get { return lastSignin; } }

        [CompilationMapping(SourceConstructFlags.Field, 7)]
        public string UserNameNormalized { get { return userNameNormalized; } }

        [CompilationMapping(SourceConstructFlags.Field, 8)]
        public FSharpOption<string> Notes { get { return notes; } }

        [CompilationMapping(SourceConstructFlags.Field, 9)]
        public string RowVersion { get { return rowVersion; } }

        [CompilationMapping(SourceConstructFlags.Field, 10)]
        public string DocumentRev { get { return documentRev; } }

        [CompilationMapping(SourceConstructFlags.Field, 11)]
        public DateTime LastUpdated { get { return lastUpdated; } }

        [CompilationMapping(SourceConstructFlags.Field, 12)]
        public string SearchLookup { get { return searchLookup; } }

        [CompilationMapping(SourceConstructFlags.Field, 13)]
        public string Signature { get { return signature; } }

        [CompilationMapping(SourceConstructFlags.Field, 14)]
        public FSharpOption<string> IdentityProviders { get { return identityProviders; } }

        [CompilationMapping(SourceConstructFlags.Field, 15)]
        public string PermissionsXml { get { return permissionsXml; } }

        /// <summary>
        /// Each parameter is copied into its field with no checks; required strings such as id and
        /// userName may still be null.
        /// </summary>
        public UserAccountEntityNativeRepresentation(string id, FSharpOption<string> fullName, string userName, FSharpOption<string> email, FSharpOption<string> emailNormalized, string state, FSharpOption<DateTime> lastSignin, string userNameNormalized, FSharpOption<string> notes, string rowVersion, string documentRev, DateTime lastUpdated, string searchLookup, string signature, FSharpOption<string> identityProviders, string permissionsXml)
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

        public override string ToString()
        {
            // Same per-call "%+A" formatting as the identity record, so the output lists all
            // sixteen fields.
            var format = new PrintfFormat<FSharpFunc<UserAccountEntityNativeRepresentation, string>, Unit, string, string, UserAccountEntityNativeRepresentation>("%+A");
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<UserAccountEntityNativeRepresentation, string>>(format).Invoke(this);
        }

        public int CompareTo(UserAccountEntityNativeRepresentation obj)
        {
            // Null sorts first: a non-null instance compared to null gives 1.
            if (obj == null)
                return 1;
            // Ordinal comparison orders by UTF-16 code unit, independent of culture; for example
            // "B" sorts before "a" because 66 is below 97. CompareOrdinal ranks a null id below
            // any non-null id.
            int result = string.CompareOrdinal(id, obj.id);
            if (result != 0)
                return result;
            // fullName is compared with F# generic comparison, under which None sorts before any
            // Some, and two Some values compare by their strings.
            result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(LanguagePrimitives.GenericComparer, fullName, obj.fullName);
            if (result != 0)
                return result;
            // Fields from userName onward are compared only when id and fullName tie.
            return EntityComparison.StructuralHelpers.CompareUserAccountRest(this, obj, null);
        }

        public int CompareTo(object obj)
        {
            return CompareTo((UserAccountEntityNativeRepresentation)obj);
        }

        public int CompareTo(object obj, IComparer comp)
        {
            // A wrong type throws InvalidCastException; null passes the cast and returns 1 below.
            var other = (UserAccountEntityNativeRepresentation)obj;
            if (other == null)
                return 1;
            // id stays ordinal whatever comparer is supplied; only fullName and the remaining
            // fields use comp.
            int result = string.CompareOrdinal(id, other.id);
            if (result != 0)
                return result;
            result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, fullName, other.fullName);
            if (result != 0)
                return result;
            return EntityComparison.StructuralHelpers.CompareUserAccountRestWith(comp, this, other, null);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            // The hash is computed by the helper with the caller's comparer across the record's
            // fields.
            return EntityComparison.StructuralHelpers.HashUserAccount(comp, this, null);
        }

        public override int GetHashCode()
        {
            // Uses F#'s generic equality comparer so the default hash follows the same rules as
            // the structural Equals paths.
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            var other = obj as UserAccountEntityNativeRepresentation;
            if (other == null)
                return false;
            // string.Equals is ordinal and case-sensitive and treats two nulls as equal; the &&
            // chain stops at the first differing field, and fields after lastSignin are left to
            // the helper.
            return string.Equals(id, other.id)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, fullName, other.fullName)
                && string.Equals(userName, other.userName)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, email, other.email)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, emailNormalized, other.emailNormalized)
                && string.Equals(state, other.state)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<DateTime>>(comp, lastSignin, other.lastSignin)
                && EntityComparison.StructuralHelpers.EqualsUserAccountRestWith(this, other, comp, null);
        }

        public bool Equals(UserAccountEntityNativeRepresentation obj)
        {
            // A null argument is unequal, so x.Equals(null) is false for any instance.
            if (obj == null)
                return false;
            // Uses F#'s equivalence-relation equality for the option fields; the string fields use
            // the same ordinal check as the comparer overload.
            return string.Equals(id, obj.id)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(fullName, obj.fullName)
                && string.Equals(userName, obj.userName)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(email, obj.email)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(emailNormalized, obj.emailNormalized)
                && string.Equals(state, obj.state)
                && EntityComparison.StructuralHelpers.EqualsUserAccountRest(this, obj, null);
        }

        public override bool Equals(object obj)
        {
            var other = obj as UserAccountEntityNativeRepresentation;
            // Non-matching types and null are never equal; typed arguments take the IEquatable
            // path.
            if (other != null)
                return Equals(other);
            return false;
        }
    }
}
