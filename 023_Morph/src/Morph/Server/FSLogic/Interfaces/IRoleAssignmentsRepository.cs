/*
 * Declares role assignment storage within a role scope. It offers grouped reads for a whole scope,
 * for one user, for one group, or for a user together with groups. It also replaces assignments
 * from a command and deletes them by role, by scope, by user or by group, each delete returning an
 * int.
 */
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.Users;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;

namespace Morph.Server.FSLogic.Interfaces;

public interface IRoleAssignmentsRepository
{
    GroupedRoleAssignmentContainer GetAllByRoleScopeGrouped(RoleScope roleScope);

    FSharpOption<GroupedRoleAssignment> GetUserRolesByRoleScope(RoleScope roleScope, Models.UserId userId);

    FSharpOption<GroupedRoleAssignment> GetUserGroupRolesByRoleScope(RoleScope roleScope, Models.UserGroupId userGroupId);

    /// <summary>
    /// userId is an option, so a lookup by groups alone passes None together with the group ids.
    /// </summary>
    UserRolesAndGroupRolesGroupedAssignments GetUserRolesAndGroupRolesGrouped(
        FSharpOption<Models.UserId> userId,
        IEnumerable<Models.UserGroupId> userGroupId);

    GroupedRoleAssignment Set(SetRoleAssignmentsDbCommand command);

    int Delete(RoleScope roleScope, RoleIdentity roleIdentity);

    int DeleteAll(RoleScope roleScope);

    int DeleteAssignments(Models.UserId userId);

    int DeleteAssignments(Models.UserGroupId groupId);
}
