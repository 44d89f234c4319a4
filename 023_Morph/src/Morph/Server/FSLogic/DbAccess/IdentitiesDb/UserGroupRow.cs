/*
 * Holds one user group record as a mutable row: ids, display and normalized names, the
 * identity-provider id and external group identifiers, state, notes, version and timestamp values,
 * who linked the group, a signature, a search lookup value and a document revision. The
 * parameterless constructor and property setters let a row be filled field by field, while the
 * full constructor sets every field at once. Equality, ordering and hashing follow field
 * declaration order. Each one checks the leading fields itself and hands the rest of the row to
 * RowComparisonHelpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Microsoft.FSharp.Core;
using AuthorizationStateMachines;


namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    [Serializable]
    [CLIMutable]
    public sealed class UserGroupRow : IEquatable<UserGroupRow>, IStructuralEquatable, IComparable<UserGroupRow>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Backing fields are internal, so code in this assembly and the helper methods can read
        /// them directly without the properties.
        /// </summary>
        internal string userGroupId;

        internal string displayName;

        internal string nameNormalized;

        internal string idpId;

        internal string extGroupObjectId;

        /// <summary>
        /// Optional values use FSharpOption, so an absent principal name, note or linking user is
        /// None rather than an empty string.
        /// </summary>
        internal FSharpOption<string> extGroupPrincipalName;

        internal string state;

        internal FSharpOption<string> notes;

        internal string rowVersion;

        internal long lastUpdated;

        internal long createdOn;

        internal FSharpOption<string> linkedByUserId;

        internal FSharpOption<string> linkedByUserName;

        internal string signature;

        internal string searchLookup;

        internal string documentRev;

        public string UserGroupId
        {
            get { return userGroupId; }
            set { userGroupId = value; }
        }

        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }

        public string NameNormalized
        {
            get { return nameNormalized; }
            set { nameNormalized = value; }
        }

        public string IdpId
        {
            get { return idpId; }
            set { idpId = value; }
        }

        public string ExtGroupObjectId
        {
            get { return extGroupObjectId; }
            set { extGroupObjectId = value; }
        }

        public FSharpOption<string> ExtGroupPrincipalName
        {
            get { return extGroupPrincipalName; }
            set { extGroupPrincipalName = value; }
        }

        public string State
        {
            get { return state; }
            set { state = value; }
        }

        public FSharpOption<string> Notes
        {
            get { return notes; }
            set { notes = value; }
        }

        public string RowVersion
        {
            get { return rowVersion; }
            set { rowVersion = value; }
        }

        public long LastUpdated
        {
            get { return lastUpdated; }
            set { lastUpdated = value; }
        }

        public long CreatedOn
        {
            get { return createdOn; }
            set { createdOn = value; }
        }

        public FSharpOption<string> LinkedByUserId
        {
            get { return linkedByUserId; }
            set { linkedByUserId = value; }
        }

        public FSharpOption<string> LinkedByUserName
        {
            get { return linkedByUserName; }
            set { linkedByUserName = value; }
        }

        public string Signature
        {
            get { return signature; }
            set { signature = value; }
        }

        public string SearchLookup
        {
            get { return searchLookup; }
            set { searchLookup = value; }
        }

        public string DocumentRev
        {
            get { return documentRev; }
            set { documentRev = value; }
        }

        /// <summary>
        /// Tells the IL trimmer to keep all public and non-public fields and properties of
        /// UserGroupRow whenever this constructor is kept, so members reached only by reflection
        /// survive trimming.
        /// </summary>
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(UserGroupRow))]
        public UserGroupRow(string userGroupId, string displayName, string nameNormalized, string idpId, string extGroupObjectId, FSharpOption<string> extGroupPrincipalName, string state, FSharpOption<string> notes, string rowVersion, long lastUpdated, long createdOn, FSharpOption<string> linkedByUserId, FSharpOption<string> linkedByUserName, string signature, string searchLookup, string documentRev)
        {
            // Fields are assigned exactly as passed, with no validation, so null strings and None
            // options are stored unchanged.
            this.userGroupId = userGroupId;
            this.displayName = displayName;
            this.nameNormalized = nameNormalized;
            this.idpId = idpId;
            this.extGroupObjectId = extGroupObjectId;
            this.extGroupPrincipalName = extGroupPrincipalName;
            this.state = state;
            this.notes = notes;
            this.rowVersion = rowVersion;
            this.lastUpdated = lastUpdated;
            this.createdOn = createdOn;
            this.linkedByUserId = linkedByUserId;
            this.linkedByUserName = linkedByUserName;
            this.signature = signature;
            this.searchLookup = searchLookup;
            this.documentRev = documentRev;
        }

        /// <summary>
        /// Leaves every field at its default: null strings and options, and zero for lastUpdated
        /// and createdOn.
        /// </summary>
        public UserGroupRow()
        {
        }

        public override string ToString()
        {
            // Formats the row with F# structured printing ("%+A"), where the + flag also prints
            // non-public details.
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<UserGroupRow, string>, Unit, string, string, UserGroupRow>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Orders rows by userGroupId, then displayName, then nameNormalized, and lets the helper
        /// decide the remaining fields. A non-null row sorts after a null argument.
        /// </summary>
        public int CompareTo(UserGroupRow obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    IComparer gcomp = LanguagePrimitives.GenericComparer;
                    // Ordinal comparison works on UTF-16 code units and ignores culture and case,
                    // so "G10" sorts before "G9" because '1' (49) is less than '9' (57). A null
                    // string sorts before any non-null one.
                    int num = string.CompareOrdinal(userGroupId, obj.userGroupId);
                    // The first field that differs decides the result, so later fields are only
                    // examined when every earlier one is ordinally equal.
                    if (num < 0) { return num; }
                    else if (num > 0) { return num; }
                    gcomp = LanguagePrimitives.GenericComparer;
                    int num2 = string.CompareOrdinal(displayName, obj.displayName);
                    if (num2 < 0) { return num2; }
                    else if (num2 > 0) { return num2; }
                    gcomp = LanguagePrimitives.GenericComparer;
                    int num3 = string.CompareOrdinal(nameNormalized, obj.nameNormalized);
                    if (num3 < 0) { return num3; }
                    // The nameNormalized result is passed on so the helper can take it into
                    // account when it compares the fields that follow.
                    return RowComparisonHelpers.CompareRemainingFields(this, obj, num3, null);
                }
                return 1;
            }
            else
            {
                if (obj != null)
                {
                    return -1;
                }
                return 0;
            }
        }

        public int CompareTo(object obj)
        {
            // The cast throws InvalidCastException for any object that is not a UserGroupRow. A
            // null argument casts to null and compares as 1.
            return CompareTo((UserGroupRow)obj);
        }

        /// <summary>
        /// Structural comparison used by F# and IStructuralComparable callers. The first three
        /// fields are still compared ordinally whatever comp is, and comp is only handed to the
        /// helper for the remaining fields.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            // The explicit cast throws InvalidCastException for an argument of another type,
            // before any field is read.
            UserGroupRow obj2 = (UserGroupRow)obj;
            if (this != null)
            {
                if ((UserGroupRow)obj != null)
                {
                    int num = string.CompareOrdinal(userGroupId, obj2.userGroupId);
                    if (num < 0) { return num; }
                    else if (num > 0) { return num; }
                    int num2 = string.CompareOrdinal(displayName, obj2.displayName);
                    if (num2 < 0) { return num2; }
                    else if (num2 > 0) { return num2; }
                    int num3 = string.CompareOrdinal(nameNormalized, obj2.nameNormalized);
                    if (num3 < 0) { return num3; }
                    return RowComparisonHelpers.CompareRemainingFieldsWithComparer(comp, this, obj2, num3, null);
                }
                return 1;
            }
            else
            {
                if ((UserGroupRow)obj != null)
                {
                    return -1;
                }
                return 0;
            }
        }

        /// <summary>
        /// The hash is computed entirely by the helper with the supplied comparer, so rows that
        /// comp treats as equal must produce equal hashes there.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                return RowComparisonHelpers.ComputeHashCode(comp, this, null);
            }
            else
            {
                return 0;
            }
        }

        public sealed override int GetHashCode()
        {
            // The default hash goes through F#'s generic equality comparer, so a plain GetHashCode
            // call and the structural overload give the same value.
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Field-by-field equality with the supplied comparer. It stops at the first mismatch and
        /// returns false, and returns false when obj is null.
        /// </summary>
        public bool Equals(UserGroupRow obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    // Static string.Equals is ordinal and case-sensitive, and treats two null
                    // strings as equal.
                    if (string.Equals(userGroupId, obj.userGroupId))
                    {
                        if (string.Equals(displayName, obj.displayName))
                        {
                            if (string.Equals(nameNormalized, obj.nameNormalized))
                            {
                                if (string.Equals(idpId, obj.idpId))
                                {
                                    if (string.Equals(extGroupObjectId, obj.extGroupObjectId))
                                    {
                                        // The principal name is an option, so it is compared with
                                        // F# generic equality under comp. Two None values are
                                        // equal, and two Some values are compared by their
                                        // contents.
                                        if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, extGroupPrincipalName, obj.extGroupPrincipalName))
                                        {
                                            if (string.Equals(state, obj.state))
                                            {
                                                // Once userGroupId through state all match, the
                                                // helper compares the fields that follow, using the
                                                // same comparer.
                                                return RowComparisonHelpers.EqualsRemainingFieldsWithComparer(this, obj, comp, null);
                                            }
                                            return false;
                                        }
                                        return false;
                                    }
                                    return false;
                                }
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return false;
            }
            else
            {
                return !(obj != null);
            }
        }

        /// <summary>
        /// A null argument or an object of another type gives false without comparing any fields.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            UserGroupRow obj2 = this;
            UserGroupRow userGroupRow = obj as UserGroupRow;
            if (userGroupRow != null)
            {
                return obj2.Equals(userGroupRow, comp);
            }
            return false;
        }

        /// <summary>
        /// Typed equality used by IEquatable callers and by Equals(object). It checks the same
        /// leading fields in the same order as the comparer overload.
        /// </summary>
        public bool Equals(UserGroupRow obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    if (string.Equals(userGroupId, obj.userGroupId))
                    {
                        if (string.Equals(displayName, obj.displayName))
                        {
                            if (string.Equals(nameNormalized, obj.nameNormalized))
                            {
                                if (string.Equals(idpId, obj.idpId))
                                {
                                    if (string.Equals(extGroupObjectId, obj.extGroupObjectId))
                                    {
                                        // Equality-relation semantics compare the optional
                                        // principal name structurally, matching None with None and
                                        // Some with Some of an equal string.
                                        if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(extGroupPrincipalName, obj.extGroupPrincipalName))
                                        {
                                            // Whether the rows are equal from this point on is
                                            // left to the helper, which receives both rows.
                                            return RowComparisonHelpers.EqualsRemainingFields(this, obj, null);
                                        }
                                        return false;
                                    }
                                    return false;
                                }
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return false;
            }
            else
            {
                return !(obj != null);
            }
        }

        /// <summary>
        /// Overrides object equality so that dictionaries and sets treat rows with matching field
        /// values as equal. A null argument or a non-UserGroupRow argument returns false.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            UserGroupRow userGroupRow = obj as UserGroupRow;
            if (userGroupRow != null)
            {
                return Equals(userGroupRow);
            }
            return false;
        }
    }
}
