using System;

namespace Morph.Server.FSLogic.Models.UsersManagementModels
{
    /// <summary>
    /// The roles a user holds in a space from now on (exclusive: they replace every role it held there).
    /// </summary>
    [Serializable]
    public sealed class SetUserRoleAssignment
    {
        public SetUserRoleAssignment(UserId userId, RoleId[] roleIds, string spaceName, bool IsExclusive)
        {
            this.userId = userId;
            this.roleIds = roleIds;
            this.spaceName = spaceName;
            this.isExclusive = IsExclusive;
        }

        public UserId userId { get; }
        public RoleId[] roleIds { get; }
        public string spaceName { get; }
        public bool isExclusive { get; }
    }

    /// <summary>
    /// The roles a user group holds in a space from now on.
    /// </summary>
    [Serializable]
    public sealed class SetUserGroupRoleAssignment
    {
        public SetUserGroupRoleAssignment(UserGroupId userGroupId, RoleId[] roleIds, string spaceName)
        {
            this.userGroupId = userGroupId;
            this.roleIds = roleIds;
            this.spaceName = spaceName;
        }

        public UserGroupId userGroupId { get; }
        public RoleId[] roleIds { get; }
        public string spaceName { get; }
    }

    /// <summary>
    /// A new user enrolled into the spaces named.
    /// </summary>
    [Serializable]
    public sealed class EnrollUserMultipleSpaces
    {
        public EnrollUserMultipleSpaces(UserId userId, string[] spaceNames)
        {
            this.userId = userId;
            this.spaceNames = spaceNames;
        }

        public UserId userId { get; }
        public string[] spaceNames { get; }
    }

    [Serializable]
    public sealed class DeleteUserRoleAssignment
    {
        public DeleteUserRoleAssignment(UserId userId, string spaceName)
        {
            this.userId = userId;
            this.spaceName = spaceName;
        }

        public UserId userId { get; }
        public string spaceName { get; }
    }

    [Serializable]
    public sealed class DeleteUserGroupRoleAssignment
    {
        public DeleteUserGroupRoleAssignment(UserGroupId userGroupId, string spaceName)
        {
            this.userGroupId = userGroupId;
            this.spaceName = spaceName;
        }

        public UserGroupId userGroupId { get; }
        public string spaceName { get; }
    }

    /// <summary>Every role assignment of a space.</summary>
    [Serializable]
    public sealed class DeleteEntireSpaceRoleAssignments
    {
        public DeleteEntireSpaceRoleAssignments(string spaceName)
        {
            this.spaceName = spaceName;
        }

        public string spaceName { get; }
    }

    /// <summary>A user group's role assignments in every space.</summary>
    [Serializable]
    public sealed class DeleteUserGroupRoleAssignmentAllSpaces
    {
        public DeleteUserGroupRoleAssignmentAllSpaces(UserGroupId userGroupId)
        {
            this.userGroupId = userGroupId;
        }

        public UserGroupId userGroupId { get; }
    }
}
