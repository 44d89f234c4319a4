using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserIdentities;
using Morph.Server.FSLogic.Models.UsersManagementModels;

namespace Morph.Server.FSLogic.IdentityManagement.AggregatedQuery;

/// <summary>
/// The roles assigned in the identities database, read space by space: those a user or a group holds directly
/// (the access audit of identity management).
/// </summary>
public sealed class RoleAssignmentsQueryService : IAggregatedAssignedRolesQueryService
{
    private readonly IIdentityManagementDbContext dbContext;

    public RoleAssignmentsQueryService(IIdentityManagementDbContext dbContext)
    {
        this.dbContext = dbContext ?? throw new ArgumentNullException(nameof(dbContext));
    }

    public Task<UserSpaceExplicitAccess> GetAllForUserAsync(UserId userId) =>
        Task.FromResult(new UserSpaceExplicitAccess(this.ExplicitAccess(FSharpOption<UserId>.Some(userId), Array.Empty<UserGroupId>())));

    public Task<UserGroupSpaceExplicitAccess> GetAllForUserGroupAsync(UserGroupId userGroupId) =>
        Task.FromResult(new UserGroupSpaceExplicitAccess(this.ExplicitAccess(FSharpOption<UserId>.None, new[] { userGroupId })));

    /// <summary>
    /// One item per space where the user or the groups have assignments, with the roles assigned there (each once).
    /// </summary>
    private SpaceExplicitAccessItem[] ExplicitAccess(FSharpOption<UserId> userId, UserGroupId[] userGroups)
    {
        using var scope = this.dbContext.CreateScope();
        return scope.RoleAssignmentsRepository.GetUserRolesAndGroupRolesGrouped(userId, userGroups).Items
            .Select(item => new SpaceExplicitAccessItem(item.Scope.Item,
                scope.RolesRepository.GetByIds(item.Scope, item.RoleAssignments.Select(x => x.RoleId).Distinct())))
            .OrderBy(x => x.spaceName, StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    // The members below are called by no built code (the space access list controller and the effective
    // permissions evaluator that call them are out: another version); what they return can't be told from here.
    public Task<QuerySpaceAggregatedRoleAssignmentsResult> QuerySpaceAggregatedRoleAssignments(IServerSpace serverSpace) =>
        throw new NotSupportedException();

    public Task<UserRolesPerScope> GetAllValidForGroupsAsync(UserGroupId[] userGroups, IEnumerable<RoleKind> additionalRoleKinds) =>
        throw new NotSupportedException();

    public Task<UserRolesPerScope> GetAllValidForUserIdentityAsync(MorphUserIdentityBase userIdentity, IEnumerable<RoleKind> additionalRoleKinds) =>
        throw new NotSupportedException();
}
