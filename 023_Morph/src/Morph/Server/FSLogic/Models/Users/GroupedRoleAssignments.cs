using System;
using System.Collections.Generic;
using System.Linq;
using Morph.Server.FSLogic.Models.IdentitiesEntities;

namespace Morph.Server.FSLogic.Models.Users
{
    /// <summary>
    /// The roles one user or one group holds in one scope: its assignments and when the first of them
    /// was made.
    /// </summary>
    [Serializable]
    public sealed class GroupedRoleAssignment
    {
        public GroupedRoleAssignment(RoleIdentity roleIdentity, RoleScope scope, RoleAssignmentsEntity[] roleAssignments, DateTime firstlyAssignedOn)
        {
            this.RoleIdentity = roleIdentity;
            this.Scope = scope;
            this.RoleAssignments = roleAssignments;
            this.FirstlyAssignedOn = firstlyAssignedOn;
        }

        public RoleIdentity RoleIdentity { get; }
        public RoleScope Scope { get; }
        public RoleAssignmentsEntity[] RoleAssignments { get; }
        public DateTime FirstlyAssignedOn { get; }
    }

    /// <summary>
    /// Every assignment of a scope grouped by user or group, and the ids of the roles assigned.
    /// </summary>
    [Serializable]
    public sealed class GroupedRoleAssignmentContainer
    {
        public GroupedRoleAssignmentContainer(GroupedRoleAssignment[] assignments, HashSet<RoleId> roleIds)
        {
            this.assignments = assignments;
            this.roleIds = roleIds;
        }

        public GroupedRoleAssignment[] assignments { get; }
        public HashSet<RoleId> roleIds { get; }
    }

    /// <summary>
    /// The assignments of one scope that a user holds directly or through its groups.
    /// </summary>
    [Serializable]
    public sealed class UserRolesAndGroupRolesGroupedAssignmentsItems
    {
        public UserRolesAndGroupRolesGroupedAssignmentsItems(RoleScope scope, RoleAssignmentsEntity[] roleAssignments)
        {
            this.Scope = scope;
            this.RoleAssignments = roleAssignments;
        }

        public RoleScope Scope { get; }
        public RoleAssignmentsEntity[] RoleAssignments { get; }
    }

    /// <summary>
    /// A user's own and its groups' assignments, grouped by scope.
    /// </summary>
    [Serializable]
    public sealed class UserRolesAndGroupRolesGroupedAssignments
    {
        public UserRolesAndGroupRolesGroupedAssignments(UserRolesAndGroupRolesGroupedAssignmentsItems[] items)
        {
            this.Items = items;
        }

        public UserRolesAndGroupRolesGroupedAssignmentsItems[] Items { get; }
    }
}
