/*
 * Holds one stored user-login record as a mutable row object with seventeen values, each exposed
 * through a get/set property over an internal field. A row is built either with the full
 * constructor, which sets every field in declared order, or with the parameterless constructor
 * followed by property setters. Ordering, equality and hashing walk the fields in that same
 * declared order: the first few fields are checked inline, and the rest are handed to
 * RowComparisonHelpers. ToString renders the whole row with F# structured formatting.
 */
using Microsoft.FSharp.Core;
using AuthorizationStateMachines;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    /// <summary>
    /// Serializable allows runtime serialization. CLIMutable marks the record as one that offers a
    /// parameterless constructor and property setters, both shown below, for serializers and data
    /// mappers. The RecordType mapping lets F# reflection treat the class as a record whose fields
    /// are ordered by the Field indices on the properties.
    /// </summary>
    [Serializable]
    [CLIMutable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class UserLoginRow : IEquatable<UserLoginRow>, IStructuralEquatable, IComparable<UserLoginRow>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Backing fields are hidden from the debugger's variable view, so each value shows once,
        /// through its property.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string userLoginId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string userId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string userObjectId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string idpId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string userPrincipalName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string signature;

        /// <summary>
        /// lastUpdated is a plain long, so it cannot be absent, and a default-constructed row holds
        /// 0 here; lastSignin and resolvedGroupsDate, by contrast, are optional.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal long lastUpdated;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string rowVersion;

        /// <summary>
        /// Option-typed fields such as notes may be absent; in a default-constructed row they hold
        /// null, which F# reads as None.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<string> notes;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string linkType;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<long> lastSignin;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<string> deferredLinkObjectId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<string> deferredLinkObjectIdNormalized;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<string> linkedByUserId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<string> linkedByUserName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<string> resolvedGroups;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<long> resolvedGroupsDate;

        /// <summary>
        /// The Field index on each property fixes the record's field order, 0 through 16, matching
        /// the constructor's parameter order; F# reflection and record construction rely on that
        /// order.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string UserLoginId
        {
            [DebuggerNonUserCode]
            get
            {
                return userLoginId;
            }
            [DebuggerNonUserCode]
            set
            {
                userLoginId = value;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string UserId
        {
            [DebuggerNonUserCode]
            get
            {
                return userId;
            }
            [DebuggerNonUserCode]
            set
            {
                userId = value;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public string UserObjectId
        {
            [DebuggerNonUserCode]
            get
            {
                return userObjectId;
            }
            [DebuggerNonUserCode]
            set
            {
                userObjectId = value;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public string IdpId
        {
            [DebuggerNonUserCode]
            get
            {
                return idpId;
            }
            [DebuggerNonUserCode]
            set
            {
                idpId = value;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public string UserPrincipalName
        {
            [DebuggerNonUserCode]
            get
            {
                return userPrincipalName;
            }
            [DebuggerNonUserCode]
            set
            {
                userPrincipalName = value;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public string Signature
        {
            [DebuggerNonUserCode]
            get
            {
                return signature;
            }
            [DebuggerNonUserCode]
            set
            {
                signature = value;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 6)]
        public long LastUpdated
        {
            [DebuggerNonUserCode]
            get
            {
                return lastUpdated;
            }
            [DebuggerNonUserCode]
            set
            {
                lastUpdated = value;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 7)]
        public string RowVersion
        {
            [DebuggerNonUserCode]
            get
            {
                return rowVersion;
            }
            [DebuggerNonUserCode]
            set
            {
                rowVersion = value;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 8)]
        public FSharpOption<string> Notes
        {
            [DebuggerNonUserCode]
            get
            {
                return notes;
            }
            [DebuggerNonUserCode]
            set
            {
                notes = value;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 9)]
        public string LinkType
        {
            [DebuggerNonUserCode]
            get
            {
                return linkType;
            }
            [DebuggerNonUserCode]
            set
            {
                linkType = value;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 10)]
        public FSharpOption<long> LastSignin
        {
            [DebuggerNonUserCode]
            get
            {
                return lastSignin;
            }
            [DebuggerNonUserCode]
            set
            {
                lastSignin = value;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 11)]
        public FSharpOption<string> DeferredLinkObjectId
        {
            [DebuggerNonUserCode]
            get
            {
                return deferredLinkObjectId;
            }
            [DebuggerNonUserCode]
            set
            {
                deferredLinkObjectId = value;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 12)]
        public FSharpOption<string> DeferredLinkObjectIdNormalized
        {
            [DebuggerNonUserCode]
            get
            {
                return deferredLinkObjectIdNormalized;
            }
            [DebuggerNonUserCode]
            set
            {
                deferredLinkObjectIdNormalized = value;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 13)]
        public FSharpOption<string> LinkedByUserId
        {
            [DebuggerNonUserCode]
            get
            {
                return linkedByUserId;
            }
            [DebuggerNonUserCode]
            set
            {
                linkedByUserId = value;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 14)]
        public FSharpOption<string> LinkedByUserName
        {
            [DebuggerNonUserCode]
            get
            {
                return linkedByUserName;
            }
            [DebuggerNonUserCode]
            set
            {
                linkedByUserName = value;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 15)]
        public FSharpOption<string> ResolvedGroups
        {
            [DebuggerNonUserCode]
            get
            {
                return resolvedGroups;
            }
            [DebuggerNonUserCode]
            set
            {
                resolvedGroups = value;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 16)]
        public FSharpOption<long> ResolvedGroupsDate
        {
            [DebuggerNonUserCode]
            get
            {
                return resolvedGroupsDate;
            }
            [DebuggerNonUserCode]
            set
            {
                resolvedGroupsDate = value;
            }
        }

        /// <summary>
        /// Takes one argument per field in Field-index order and stores each unchanged, with no
        /// null or format checks. DynamicDependency keeps all fields and properties of the type
        /// from being trimmed away, so reflection-based readers still find them.
        /// </summary>
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(UserLoginRow))]
        public UserLoginRow(string userLoginId, string userId, string userObjectId, string idpId, string userPrincipalName, string signature, long lastUpdated, string rowVersion, FSharpOption<string> notes, string linkType, FSharpOption<long> lastSignin, FSharpOption<string> deferredLinkObjectId, FSharpOption<string> deferredLinkObjectIdNormalized, FSharpOption<string> linkedByUserId, FSharpOption<string> linkedByUserName, FSharpOption<string> resolvedGroups, FSharpOption<long> resolvedGroupsDate)
        {
            this.userLoginId = userLoginId;
            this.userId = userId;
            this.userObjectId = userObjectId;
            this.idpId = idpId;
            this.userPrincipalName = userPrincipalName;
            this.signature = signature;
            this.lastUpdated = lastUpdated;
            this.rowVersion = rowVersion;
            this.notes = notes;
            this.linkType = linkType;
            this.lastSignin = lastSignin;
            this.deferredLinkObjectId = deferredLinkObjectId;
            this.deferredLinkObjectIdNormalized = deferredLinkObjectIdNormalized;
            this.linkedByUserId = linkedByUserId;
            this.linkedByUserName = linkedByUserName;
            this.resolvedGroups = resolvedGroups;
            this.resolvedGroupsDate = resolvedGroupsDate;
        }

        /// <summary>
        /// Leaves every field at its default: strings and options are null, so the options read as
        /// None, and lastUpdated is 0. Callers fill in values afterwards through the setters.
        /// </summary>
        public UserLoginRow()
        {
        }

        /// <summary>
        /// The "%+A" format prints the row in F# structured form, listing each field by name with
        /// its value and showing options as Some or None.
        /// </summary>
        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<UserLoginRow, string>>(new PrintfFormat<FSharpFunc<UserLoginRow, string>, Unit, string, string, UserLoginRow>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Orders rows by ordinal (char-code, culture-insensitive) comparison of userLoginId, then
        /// userId, then userObjectId, then idpId, and the first non-zero result decides. For
        /// example, "a" against "B" gives 31, a positive result, because 'a' is 97 and 'B' is 66. A
        /// null argument sorts before any row, so row.CompareTo(null) returns 1.
        /// </summary>
        public int CompareTo(UserLoginRow obj)
        {
            if (this == null)
            {
                if (obj == null)
                {
                    return 0;
                }
                return -1;
            }
            if (obj == null)
            {
                return 1;
            }
            int compareOrdinal;
            compareOrdinal = string.CompareOrdinal(userLoginId, obj.userLoginId);
            if (compareOrdinal < 0)
            {
                return compareOrdinal;
            }
            if (compareOrdinal > 0)
            {
                return compareOrdinal;
            }
            // string.CompareOrdinal treats a null string as less than any non-null one and two
            // nulls as equal, so rows with null ids still order without throwing.
            int num = string.CompareOrdinal(userId, obj.userId);
            if (num < 0)
            {
                return num;
            }
            if (num > 0)
            {
                return num;
            }
            int num2 = string.CompareOrdinal(userObjectId, obj.userObjectId);
            if (num2 < 0)
            {
                return num2;
            }
            if (num2 > 0)
            {
                return num2;
            }
            int num3 = string.CompareOrdinal(idpId, obj.idpId);
            if (num3 < 0)
            {
                return num3;
            }
            // When idpId does not put this row first, its result num3 (zero or positive) is passed
            // with both rows to the helper, whose return value becomes the result.
            return RowComparisonHelpers.CompareRemainingFields(this, obj, num3, null);
        }

        /// <summary>
        /// This is the non-generic IComparable entry point. A null obj casts to null and returns 1,
        /// while an object of another type makes the cast throw InvalidCastException.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo((UserLoginRow)obj);
        }

        /// <summary>
        /// This is the structural comparison used when an outer IComparer drives ordering. The
        /// first three ids are still compared ordinally here without using comp. Only when
        /// userObjectId also ties are comp and both rows passed to the helper, whose result is
        /// returned. As in the generic overload, an object of another type throws on the cast.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            UserLoginRow userLoginRow = (UserLoginRow)obj;
            if (this == null)
            {
                if ((UserLoginRow)obj == null)
                {
                    return 0;
                }
                return -1;
            }
            if ((UserLoginRow)obj == null)
            {
                return 1;
            }
            int num = string.CompareOrdinal(userLoginId, userLoginRow.userLoginId);
            if (num < 0)
            {
                return num;
            }
            if (num > 0)
            {
                return num;
            }
            int num2 = string.CompareOrdinal(userId, userLoginRow.userId);
            if (num2 < 0)
            {
                return num2;
            }
            if (num2 > 0)
            {
                return num2;
            }
            int num3 = string.CompareOrdinal(userObjectId, userLoginRow.userObjectId);
            if (num3 < 0)
            {
                return num3;
            }
            if (num3 > 0)
            {
                return num3;
            }
            return RowComparisonHelpers.CompareRemainingFieldsWithComparer(comp, this, userLoginRow, null);
        }

        /// <summary>
        /// The hash over the fields is computed entirely by the helper, using the supplied
        /// comparer.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this == null)
            {
                return 0;
            }
            return RowComparisonHelpers.HashFields(comp, this, null);
        }

        /// <summary>
        /// Passes F#'s generic equality comparer to the structural overload, so the plain hash and
        /// the comparer-based hash share one path through the helper.
        /// </summary>
        public override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// This is structural equality with a caller-supplied comparer. Beyond the receiver check,
        /// the whole comparison, including a null obj, is handed to the helper along with comp.
        /// </summary>
        public bool Equals(UserLoginRow obj, IEqualityComparer comp)
        {
            if (this == null)
            {
                return obj == null;
            }
            return RowComparisonHelpers.EqualsWithComparer(this, obj, comp, null);
        }

        /// <summary>
        /// Any obj that is not a UserLoginRow, including null, is unequal. A matching object goes
        /// through the typed comparer overload.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            UserLoginRow userLoginRow = obj as UserLoginRow;
            if (userLoginRow != null)
            {
                return Equals(userLoginRow, comp);
            }
            return false;
        }

        /// <summary>
        /// Checks the first seven fields inline and returns false at the first mismatch, so rows
        /// that differ in userLoginId stop after one comparison. The static string.Equals is
        /// ordinal and case-sensitive, so "Alice" and "alice" differ, and two null strings count as
        /// equal. Fields from rowVersion onward are left to the helper.
        /// </summary>
        public bool Equals(UserLoginRow obj)
        {
            if (this == null)
            {
                return obj == null;
            }
            if (obj == null)
            {
                return false;
            }
            if (!string.Equals(userLoginId, obj.userLoginId))
            {
                return false;
            }
            if (!string.Equals(userId, obj.userId))
            {
                return false;
            }
            if (!string.Equals(userObjectId, obj.userObjectId))
            {
                return false;
            }
            if (!string.Equals(idpId, obj.idpId))
            {
                return false;
            }
            if (!string.Equals(userPrincipalName, obj.userPrincipalName))
            {
                return false;
            }
            if (!string.Equals(signature, obj.signature))
            {
                return false;
            }
            if (lastUpdated != obj.lastUpdated)
            {
                return false;
            }
            return RowComparisonHelpers.EqualsRemainingFields(this, obj, null);
        }

        /// <summary>
        /// This is the object override used by hash-based collections and other Equals(object)
        /// callers. Null or another type returns false; otherwise the typed overload decides, so
        /// both overloads give the same answer for a UserLoginRow.
        /// </summary>
        public override bool Equals(object obj)
        {
            UserLoginRow userLoginRow = obj as UserLoginRow;
            if (userLoginRow != null)
            {
                return Equals(userLoginRow);
            }
            return false;
        }
    }
}
