using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.IdentitiesEntities;

namespace Morph.Server.FSLogic.Models.UsersManagementModels
{
    /// <summary>
    /// Who a line of a space's access list is for: a user, a system account (anonymous, system, regular or the
    /// legacy space password user), a user group, or a user or group whose record no longer stands.
    /// </summary>
    [Serializable]
    public abstract class RoleAssignmentsResultLineIdentity
    {
        public static class Tags
        {
            public const int SystemAccount = 0;
            public const int User = 1;
            public const int UserGroup = 2;
            public const int MissingUser = 3;
            public const int MissingUserGroup = 4;
        }

        public abstract int Tag { get; }

        public static RoleAssignmentsResultLineIdentity NewSystemAccount(UserAccountEntity item) => new SystemAccount(item);

        public static RoleAssignmentsResultLineIdentity NewUser(UserAccountEntity item) => new User(item);

        public static RoleAssignmentsResultLineIdentity NewUserGroup(UserGroupEntity item) => new UserGroup(item);

        public static RoleAssignmentsResultLineIdentity NewMissingUser(UserId userId) => new MissingUser(userId);

        public static RoleAssignmentsResultLineIdentity NewMissingUserGroup(UserGroupId userGroupId) => new MissingUserGroup(userGroupId);

        public sealed class SystemAccount : RoleAssignmentsResultLineIdentity
        {
            internal readonly UserAccountEntity item;
            internal SystemAccount(UserAccountEntity item) { this.item = item; }
            public UserAccountEntity Item => item;
            public override int Tag => Tags.SystemAccount;
        }

        public sealed class User : RoleAssignmentsResultLineIdentity
        {
            internal readonly UserAccountEntity item;
            internal User(UserAccountEntity item) { this.item = item; }
            public UserAccountEntity Item => item;
            public override int Tag => Tags.User;
        }

        public sealed class UserGroup : RoleAssignmentsResultLineIdentity
        {
            internal readonly UserGroupEntity item;
            internal UserGroup(UserGroupEntity item) { this.item = item; }
            public UserGroupEntity Item => item;
            public override int Tag => Tags.UserGroup;
        }

        public sealed class MissingUser : RoleAssignmentsResultLineIdentity
        {
            internal readonly UserId _userId;
            internal MissingUser(UserId userId) { _userId = userId; }
            public UserId userId => _userId;
            public override int Tag => Tags.MissingUser;
        }

        public sealed class MissingUserGroup : RoleAssignmentsResultLineIdentity
        {
            internal readonly UserGroupId _userGroupId;
            internal MissingUserGroup(UserGroupId userGroupId) { _userGroupId = userGroupId; }
            public UserGroupId userGroupId => _userGroupId;
            public override int Tag => Tags.MissingUserGroup;
        }
    }

    /// <summary>
    /// One line of a space's access list: who it is for, the roles assigned to it in the space (and the ids of
    /// assigned roles that no longer stand), the roles it has through its groups, whether the stored assignment's
    /// signature is valid, and when a role was first assigned.
    /// </summary>
    [Serializable]
    public sealed class AggregatedRoleAssignmentsResultLine
    {
        public AggregatedRoleAssignmentsResultLine(RoleAssignmentsResultLineIdentity identity, RoleEntity[] assignedRoles,
            RoleId[] missingRoleIds, RoleEntity[] inheritedRoles, bool isSignatureValid, FSharpOption<DateTime> firstlyAssignedOn)
        {
            this.identity = identity;
            this.assignedRoles = assignedRoles;
            this.missingRoleIds = missingRoleIds;
            this.inheritedRoles = inheritedRoles;
            this.isSignatureValid = isSignatureValid;
            this.firstlyAssignedOn = firstlyAssignedOn;
        }

        // ReSharper disable InconsistentNaming
        public RoleAssignmentsResultLineIdentity identity { get; }

        public RoleEntity[] assignedRoles { get; }

        public RoleId[] missingRoleIds { get; }

        public RoleEntity[] inheritedRoles { get; }

        public bool isSignatureValid { get; }

        public FSharpOption<DateTime> firstlyAssignedOn { get; }
        // ReSharper restore InconsistentNaming
    }

    /// <summary>The access list of a space: a line per user, system account or group with roles in it.</summary>
    [Serializable]
    public sealed class QuerySpaceAggregatedRoleAssignmentsResult
    {
        public QuerySpaceAggregatedRoleAssignmentsResult(AggregatedRoleAssignmentsResultLine[] lines)
        {
            this.lines = lines;
        }

        // ReSharper disable once InconsistentNaming
        public AggregatedRoleAssignmentsResultLine[] lines { get; }
    }

    /// <summary>A space and the roles a user or group holds in it.</summary>
    [Serializable]
    public sealed class SpaceExplicitAccessItem
    {
        public SpaceExplicitAccessItem(string spaceName, RoleEntity[] roles)
        {
            this.spaceName = spaceName;
            this.roles = roles;
        }

        // ReSharper disable InconsistentNaming
        public string spaceName { get; }

        public RoleEntity[] roles { get; }
        // ReSharper restore InconsistentNaming
    }

    /// <summary>The spaces where a user has roles assigned to it directly, with those roles.</summary>
    [Serializable]
    public sealed class UserSpaceExplicitAccess
    {
        public UserSpaceExplicitAccess(SpaceExplicitAccessItem[] items)
        {
            this.items = items;
        }

        // ReSharper disable once InconsistentNaming
        public SpaceExplicitAccessItem[] items { get; }
    }

    /// <summary>The spaces where a user group has roles assigned to it directly, with those roles.</summary>
    [Serializable]
    public sealed class UserGroupSpaceExplicitAccess
    {
        public UserGroupSpaceExplicitAccess(SpaceExplicitAccessItem[] items)
        {
            this.items = items;
        }

        // ReSharper disable once InconsistentNaming
        public SpaceExplicitAccessItem[] items { get; }
    }

    /// <summary>
    /// The roles a user identity holds, space by space: its own, its groups' and the additional role kinds asked
    /// for, from which the effective permissions in each space are composed.
    /// </summary>
    [Serializable]
    public sealed class UserRolesPerScope
    {
        public UserRolesPerScope(SpaceExplicitAccessItem[] items)
        {
            this.items = items;
        }

        // ReSharper disable once InconsistentNaming
        public SpaceExplicitAccessItem[] items { get; }
    }
}
