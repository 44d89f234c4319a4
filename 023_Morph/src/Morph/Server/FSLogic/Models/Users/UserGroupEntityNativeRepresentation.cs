/*
 * Carries a user group in flat form: string identifiers and names, state and notes, timestamps,
 * who linked it, plus row version, signature, search lookup and document revision, with optional
 * values as F# string options. The constructor sets every field and the properties expose them
 * read-only. Ordering looks first at userGroupId, then at displayName, both compared ordinally,
 * and only then consults StructuralHelpers for the rest. Equality compares the leading identity
 * and name fields inline and stops at the first mismatch, then hands the remaining fields to
 * StructuralHelpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using AuthorizationRequirementHandlers;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.IdentitiesEntities
{
	/// <summary>
	/// The CompilationMapping indices on the properties, 0 to 15, fix the record's field order,
	/// which matches the constructor's parameter order.
	/// </summary>
	[Serializable]
	[CompilationMapping(SourceConstructFlags.RecordType)]
	[RequireQualifiedAccess]
	public sealed class UserGroupEntityNativeRepresentation : IEquatable<UserGroupEntityNativeRepresentation>, IComparable<UserGroupEntityNativeRepresentation>, IComparable, IStructuralEquatable, IStructuralComparable
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal string userGroupId;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal string displayName;

		/// <summary>
		/// nameNormalized is stored separately from displayName, and both take part in equality;
		/// nothing in this type derives one from the other.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal string nameNormalized;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal string idpId;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal string extGroupObjectId;

		/// <summary>
		/// The optional fields are F# options whose None is null at runtime; extGroupPrincipalName
		/// is compared through F# generic equality rather than string.Equals.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal FSharpOption<string> extGroupPrincipalName;

		/// <summary>
		/// state is a plain string here, so any value, including null, is accepted and compared
		/// ordinally.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal string state;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal FSharpOption<string> notes;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal string rowVersion;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal DateTime lastUpdated;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal DateTime createdOn;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal FSharpOption<string> linkedByUserId;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal FSharpOption<string> linkedByUserName;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal string signature;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal string searchLookup;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal string documentRev;

		[CompilationMapping(SourceConstructFlags.Field, 0)]
		public string UserGroupId
		{
			get
			{
				return this.userGroupId;
			}
		}

		[CompilationMapping(SourceConstructFlags.Field, 1)]
		public string DisplayName
		{
			get
			{
				return this.displayName;
			}
		}

		[CompilationMapping(SourceConstructFlags.Field, 2)]
		public string NameNormalized
		{
			get
			{
				return this.nameNormalized;
			}
		}

		[CompilationMapping(SourceConstructFlags.Field, 3)]
		public string IdpId
		{
			get
			{
				return this.idpId;
			}
		}

		[CompilationMapping(SourceConstructFlags.Field, 4)]
		public string ExtGroupObjectId
		{
			get
			{
				return this.extGroupObjectId;
			}
		}

		[CompilationMapping(SourceConstructFlags.Field, 5)]
		public FSharpOption<string> ExtGroupPrincipalName
		{
			get
			{
				return this.extGroupPrincipalName;
			}
		}

		[CompilationMapping(SourceConstructFlags.Field, 6)]
		public string State
		{
			get
			{
				return this.state;
			}
		}

		[CompilationMapping(SourceConstructFlags.Field, 7)]
		public FSharpOption<string> Notes
		{
			get
			{
				return this.notes;
			}
		}

		[CompilationMapping(SourceConstructFlags.Field, 8)]
		public string RowVersion
		{
			get
			{
				return this.rowVersion;
			}
		}

		[CompilationMapping(SourceConstructFlags.Field, 9)]
		public DateTime LastUpdated
		{
			get
			{
				return this.lastUpdated;
			}
		}

		[CompilationMapping(SourceConstructFlags.Field, 10)]
		public DateTime CreatedOn
		{
			get
			{
				return this.createdOn;
			}
		}

		[CompilationMapping(SourceConstructFlags.Field, 11)]
		public FSharpOption<string> LinkedByUserId
		{
			get
			{
				return this.linkedByUserId;
			}
		}

		[CompilationMapping(SourceConstructFlags.Field, 12)]
		public FSharpOption<string> LinkedByUserName
		{
			get
			{
				return this.linkedByUserName;
			}
		}

		[CompilationMapping(SourceConstructFlags.Field, 13)]
		public string Signature
		{
			get
			{
				return this.signature;
			}
		}

		[CompilationMapping(SourceConstructFlags.Field, 14)]
		public string SearchLookup
		{
			get
			{
				return this.searchLookup;
			}
		}

		[CompilationMapping(SourceConstructFlags.Field, 15)]
		public string DocumentRev
		{
			get
			{
				return this.documentRev;
			}
		}

		/// <summary>
		/// Assigns the arguments unchanged, with no trimming, normalising or null checks, so
		/// nameNormalized holds exactly what the caller passed.
		/// </summary>
		public UserGroupEntityNativeRepresentation(string userGroupId, string displayName, string nameNormalized, string idpId, string extGroupObjectId, FSharpOption<string> extGroupPrincipalName, string state, FSharpOption<string> notes, string rowVersion, DateTime lastUpdated, DateTime createdOn, FSharpOption<string> linkedByUserId, FSharpOption<string> linkedByUserName, string signature, string searchLookup, string documentRev)
		{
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

		public override string ToString()
		{
			// Formats the record with F#'s structured %+A layout, listing each field by name.
			return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<UserGroupEntityNativeRepresentation, string>>(new PrintfFormat<FSharpFunc<UserGroupEntityNativeRepresentation, string>, Unit, string, string, UserGroupEntityNativeRepresentation>("%+A")).Invoke(this);
		}

		/// <summary>
		/// A null obj returns 1. Otherwise userGroupId decides first via string.CompareOrdinal,
		/// which compares UTF-16 code units, so "G2" sorts before "g1" because 'G' (71) is below
		/// 'g' (103). Only when the ids are equal does displayName decide, and then the helper. A
		/// null string sorts before any non-null one, and the result can be any negative or
		/// positive int, so callers should test only its sign.
		/// </summary>
		public int CompareTo(UserGroupEntityNativeRepresentation obj)
		{
			if (this != null)
			{
				if (obj != null)
				{
					int num = string.CompareOrdinal(this.userGroupId, obj.userGroupId);
					if (num < 0)
					{
						return num;
					}
					if (num > 0)
					{
						return num;
					}
					num = string.CompareOrdinal(this.displayName, obj.displayName);
					if (num < 0)
					{
						return num;
					}
					if (num > 0)
					{
						return num;
					}
					return StructuralHelpers.CompareUserGroupRemainingFields(this, obj, null);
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

		/// <summary>
		/// The cast throws InvalidCastException for another type; a null obj returns 1 through the
		/// typed overload.
		/// </summary>
		public int CompareTo(object obj)
		{
			return this.CompareTo((UserGroupEntityNativeRepresentation)obj);
		}

		/// <summary>
		/// Same order as the typed CompareTo. The two leading string keys are compared ordinally
		/// whatever comp is, and comp is only passed on for the remaining fields.
		/// </summary>
		public int CompareTo(object obj, IComparer comp)
		{
			UserGroupEntityNativeRepresentation userGroupEntityNativeRepresentation = (UserGroupEntityNativeRepresentation)obj;
			if (this != null)
			{
				if ((UserGroupEntityNativeRepresentation)obj != null)
				{
					int num = string.CompareOrdinal(this.userGroupId, userGroupEntityNativeRepresentation.userGroupId);
					if (num < 0)
					{
						return num;
					}
					if (num > 0)
					{
						return num;
					}
					num = string.CompareOrdinal(this.displayName, userGroupEntityNativeRepresentation.displayName);
					if (num < 0)
					{
						return num;
					}
					if (num > 0)
					{
						return num;
					}
					return StructuralHelpers.CompareUserGroupRemainingFieldsWithComparer(comp, this, userGroupEntityNativeRepresentation, null);
				}
				return 1;
			}
			else
			{
				if ((UserGroupEntityNativeRepresentation)obj != null)
				{
					return -1;
				}
				return 0;
			}
		}

		public int GetHashCode(IEqualityComparer comp)
		{
			if (this != null)
			{
				// The hash comes entirely from StructuralHelpers.HashUserGroup with the given
				// comparer.
				return StructuralHelpers.HashUserGroup(comp, this, null);
			}
			return 0;
		}

		public sealed override int GetHashCode()
		{
			// Uses F#'s generic equality comparer, so the default hash shares the structural
			// hash's helper.
			return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
		}

		public bool Equals(object obj, IEqualityComparer comp)
		{
			if (this != null)
			{
				UserGroupEntityNativeRepresentation userGroupEntityNativeRepresentation = obj as UserGroupEntityNativeRepresentation;
				if (userGroupEntityNativeRepresentation != null)
				{
					// Seven fields are checked in declaration order, userGroupId through state,
					// using case-sensitive ordinal string.Equals, so "Admins" and "admins" differ
					// while two nulls match. The option goes through comp, and the first mismatch
					// returns false without calling the helper.
					if (string.Equals(this.userGroupId, userGroupEntityNativeRepresentation.userGroupId) && string.Equals(this.displayName, userGroupEntityNativeRepresentation.displayName) && string.Equals(this.nameNormalized, userGroupEntityNativeRepresentation.nameNormalized) && string.Equals(this.idpId, userGroupEntityNativeRepresentation.idpId) && string.Equals(this.extGroupObjectId, userGroupEntityNativeRepresentation.extGroupObjectId) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, this.extGroupPrincipalName, userGroupEntityNativeRepresentation.extGroupPrincipalName) && string.Equals(this.state, userGroupEntityNativeRepresentation.state))
					{
						return StructuralHelpers.EqualsUserGroupRemainingFieldsWithComparer(this, userGroupEntityNativeRepresentation, comp, null);
					}
					return false;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return !(obj != null);
			}
		}

		public bool Equals(UserGroupEntityNativeRepresentation obj)
		{
			if (this != null)
			{
				if (obj != null)
				{
					// This chain stops after extGroupPrincipalName, compared with F#'s ER generic
					// equality; state and all later fields are left to
					// EqualsUserGroupRemainingFields.
					if (string.Equals(this.userGroupId, obj.userGroupId) && string.Equals(this.displayName, obj.displayName) && string.Equals(this.nameNormalized, obj.nameNormalized) && string.Equals(this.idpId, obj.idpId) && string.Equals(this.extGroupObjectId, obj.extGroupObjectId) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(this.extGroupPrincipalName, obj.extGroupPrincipalName))
					{
						return StructuralHelpers.EqualsUserGroupRemainingFields(this, obj, null);
					}
					return false;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return !(obj != null);
			}
		}

		public sealed override bool Equals(object obj)
		{
			// Null or another type gives false before the typed Equals runs.
			UserGroupEntityNativeRepresentation userGroupEntityNativeRepresentation = obj as UserGroupEntityNativeRepresentation;
			if (userGroupEntityNativeRepresentation != null)
			{
				return this.Equals(userGroupEntityNativeRepresentation);
			}
			else
			{
				return false;
			}
		}
	}
}
