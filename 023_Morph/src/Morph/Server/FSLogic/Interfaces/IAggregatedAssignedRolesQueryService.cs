/*
 * Read-side contract for role assignments, with every query completing asynchronously. It
 * aggregates the assignments of a whole server space, and it collects roles per scope either for a
 * set of user groups or for one user identity, each also given additional RoleKind values. It also
 * lists explicit space access for a single user or user group.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UserIdentities;
using Morph.Server.FSLogic.Models.UsersManagementModels;

using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Morph.Server.FSLogic.Interfaces
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::Microsoft.FSharp.Core.Interface]
    public interface IAggregatedAssignedRolesQueryService
    {
        Task<QuerySpaceAggregatedRoleAssignmentsResult> QuerySpaceAggregatedRoleAssignments(
            global::Morph.Server.FSLogic.Models.IServerSpace serverSpace);

        Task<UserRolesPerScope> GetAllValidForGroupsAsync(UserGroupId[] userGroups, IEnumerable<RoleKind> additionalRoleKinds);

        Task<UserRolesPerScope> GetAllValidForUserIdentityAsync(MorphUserIdentityBase userIdentity, IEnumerable<RoleKind> additionalRoleKinds);

        Task<UserSpaceExplicitAccess> GetAllForUserAsync(UserId userId);

        Task<UserGroupSpaceExplicitAccess> GetAllForUserGroupAsync(UserGroupId userGroupId);
    }
}
