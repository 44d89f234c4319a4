/*
 * Holds one role assignment as an immutable F# record: the role, its scope, whether it targets a
 * user or a group, when it was first and most recently assigned, and its entity state. Every field
 * is set once by the constructor and read through a getter. Ordering, hashing and most of equality
 * are handed to StructuralHelpers, and the typed and untyped overloads funnel into those same
 * helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using AuthorizationRequirementHandlers;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace Morph.Server.FSLogic.Models.IdentitiesEntities
{
	/// <summary>
	/// The CompilationMapping indices on the properties, 0 to 8, give the record's field order,
	/// which is also the constructor's argument order.
	/// </summary>
	[Serializable]
	[CompilationMapping(SourceConstructFlags.RecordType)]
	[RequireQualifiedAccess]
	public sealed class RoleAssignmentsEntity : IEquatable<RoleAssignmentsEntity>, IComparable<RoleAssignmentsEntity>, IComparable, IStructuralEquatable, IStructuralComparable
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal RoleAssignmentId roleAssignmentId;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal RoleId roleId;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal RoleScope scope;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal RoleIdentity assignmentKind;

		/// <summary>
		/// FSharpOption represents None as null at runtime, so userId and groupId may legitimately
		/// hold null.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal FSharpOption<UserId> userId;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal FSharpOption<UserGroupId> groupId;

		/// <summary>
		/// Both timestamps are stored as given, with no check of their order or DateTimeKind.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal DateTime firstlyAssignedOn;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal DateTime assignedOn;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal EntityState state;

		[CompilationMapping(SourceConstructFlags.Field, 0)]
		public RoleAssignmentId RoleAssignmentId
		{
			get
			{
				return this.roleAssignmentId;
			}
		}

		[CompilationMapping(SourceConstructFlags.Field, 1)]
		public RoleId RoleId
		{
			get
			{
				return this.roleId;
			}
		}

		[CompilationMapping(SourceConstructFlags.Field, 2)]
		public RoleScope Scope
		{
			get
			{
				return this.scope;
			}
		}

		[CompilationMapping(SourceConstructFlags.Field, 3)]
		public RoleIdentity AssignmentKind
		{
			get
			{
				return this.assignmentKind;
			}
		}

		[CompilationMapping(SourceConstructFlags.Field, 4)]
		public FSharpOption<UserId> UserId
		{
			get
			{
				return this.userId;
			}
		}

		[CompilationMapping(SourceConstructFlags.Field, 5)]
		public FSharpOption<UserGroupId> GroupId
		{
			get
			{
				return this.groupId;
			}
		}

		[CompilationMapping(SourceConstructFlags.Field, 6)]
		public DateTime FirstlyAssignedOn
		{
			get
			{
				return this.firstlyAssignedOn;
			}
		}

		[CompilationMapping(SourceConstructFlags.Field, 7)]
		public DateTime AssignedOn
		{
			get
			{
				return this.assignedOn;
			}
		}

		[CompilationMapping(SourceConstructFlags.Field, 8)]
		public EntityState State
		{
			get
			{
				return this.state;
			}
		}

		/// <summary>
		/// Copies each argument straight into its field without validation, so null references and
		/// None options are kept as passed.
		/// </summary>
		public RoleAssignmentsEntity(RoleAssignmentId roleAssignmentId, RoleId roleId, RoleScope scope, RoleIdentity assignmentKind, FSharpOption<UserId> userId, FSharpOption<UserGroupId> groupId, DateTime firstlyAssignedOn, DateTime assignedOn, EntityState state)
		{
			this.roleAssignmentId = roleAssignmentId;
			this.roleId = roleId;
			this.scope = scope;
			this.assignmentKind = assignmentKind;
			this.userId = userId;
			this.groupId = groupId;
			this.firstlyAssignedOn = firstlyAssignedOn;
			this.assignedOn = assignedOn;
			this.state = state;
		}

		public override string ToString()
		{
			// Applies F#'s structured %+A printf format to this instance, which prints the record
			// with its field names.
			return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RoleAssignmentsEntity, string>>(new PrintfFormat<FSharpFunc<RoleAssignmentsEntity, string>, Unit, string, string, RoleAssignmentsEntity>("%+A")).Invoke(this);
		}

		/// <summary>
		/// A null argument makes this instance sort higher and returns 1; otherwise the sign of the
		/// result comes entirely from StructuralHelpers.CompareRoleAssignments.
		/// </summary>
		public int CompareTo(RoleAssignmentsEntity obj)
		{
			if (this != null)
			{
				if (obj != null)
				{
					return StructuralHelpers.CompareRoleAssignments(this, obj, null);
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
		/// The cast throws InvalidCastException for any other type; a null obj casts to null and
		/// returns 1.
		/// </summary>
		public int CompareTo(object obj)
		{
			return this.CompareTo((RoleAssignmentsEntity)obj);
		}

		/// <summary>
		/// Same null rules as the typed overload, but the caller's IComparer is passed on to the
		/// helper.
		/// </summary>
		public int CompareTo(object obj, IComparer comp)
		{
			RoleAssignmentsEntity roleAssignmentsEntity = (RoleAssignmentsEntity)obj;
			if (this != null)
			{
				if ((RoleAssignmentsEntity)obj != null)
				{
					return StructuralHelpers.CompareRoleAssignmentsWithComparer(comp, this, roleAssignmentsEntity, null);
				}
				return 1;
			}
			else
			{
				if ((RoleAssignmentsEntity)obj != null)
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
				return StructuralHelpers.HashRoleAssignments(comp, this, null);
			}
			return 0;
		}

		/// <summary>
		/// Uses F#'s generic equality comparer, so the default hash goes through the same helper as
		/// the structural hash.
		/// </summary>
		public sealed override int GetHashCode()
		{
			return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
		}

		/// <summary>
		/// roleAssignmentId is compared first with the supplied comparer, so records with different
		/// ids return false without calling the helper; an obj that is null or of another type also
		/// gives false.
		/// </summary>
		public bool Equals(object obj, IEqualityComparer comp)
		{
			if (this != null)
			{
				RoleAssignmentsEntity roleAssignmentsEntity = obj as RoleAssignmentsEntity;
				if (roleAssignmentsEntity != null)
				{
					RoleAssignmentId _RoleAssignmentId = this.roleAssignmentId;
					RoleAssignmentId _RoleAssignmentId2 = roleAssignmentsEntity.roleAssignmentId;
					if (_RoleAssignmentId.Equals(_RoleAssignmentId2, comp))
					{
						return StructuralHelpers.EqualsRoleAssignmentsRemainingFieldsWithComparer(this, roleAssignmentsEntity, comp, null);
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

		/// <summary>
		/// Passes obj, which may be null, straight to StructuralHelpers.EqualsRoleAssignments, with
		/// no separate id check first.
		/// </summary>
		public bool Equals(RoleAssignmentsEntity obj)
		{
			if (this != null)
			{
				return StructuralHelpers.EqualsRoleAssignments(this, obj, null);
			}
			else
			{
				return !(obj != null);
			}
		}

		/// <summary>
		/// Null or a different type gives false before the typed Equals runs.
		/// </summary>
		public sealed override bool Equals(object obj)
		{
			RoleAssignmentsEntity roleAssignmentsEntity = obj as RoleAssignmentsEntity;
			if (roleAssignmentsEntity != null)
			{
				return this.Equals(roleAssignmentsEntity);
			}
			else
			{
				return false;
			}
		}
	}
}
