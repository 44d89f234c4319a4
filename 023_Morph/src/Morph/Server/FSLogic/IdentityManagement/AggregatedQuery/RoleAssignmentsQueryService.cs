using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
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

    private readonly IServiceUsersCollection serviceUsers;

    public RoleAssignmentsQueryService(IIdentityManagementDbContext dbContext, IServiceUsersCollection serviceUsers)
    {
        this.dbContext = dbContext ?? throw new ArgumentNullException(nameof(dbContext));
        this.serviceUsers = serviceUsers;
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

    /// <summary>
    /// The access list of a space (024 SpaceAclAssignmentsApiController): a line per user, system account (the service
    /// users of the server, or an account of another kind) or group with roles assigned there, and the ids of assigned roles that no longer stand. A user's groups come with its
    /// sign-in identity, not with its account, so the list tells no roles held through groups.
    /// </summary>
    public Task<QuerySpaceAggregatedRoleAssignmentsResult> QuerySpaceAggregatedRoleAssignments(IServerSpace serverSpace)
    {
        using var scope = this.dbContext.CreateScope();
        var roleScope = RoleScope.ForSpace(serverSpace.Name);
        var grouped = scope.RoleAssignmentsRepository.GetAllByRoleScopeGrouped(roleScope);
        var roles = scope.RolesRepository.GetByIds(roleScope, grouped.roleIds).ToDictionary(x => x.RoleId);
        RoleAssignmentsResultLineIdentity Identity(RoleIdentity roleIdentity) => roleIdentity switch
        {
            RoleIdentity.User user when this.serviceUsers.TryGetUser(user.Item) is { } serviceUser => RoleAssignmentsResultLineIdentity.NewSystemAccount(serviceUser.Value),
            RoleIdentity.User user => scope.UsersRepository.GetById(user.Item) is { } account
                ? account.Value.UserKind.IsRegular ? RoleAssignmentsResultLineIdentity.NewUser(account.Value) : RoleAssignmentsResultLineIdentity.NewSystemAccount(account.Value)
                : RoleAssignmentsResultLineIdentity.NewMissingUser(user.Item),
            RoleIdentity.Group group => scope.UserGroupsRepository.GetById(group.Item) is { } userGroup
                ? RoleAssignmentsResultLineIdentity.NewUserGroup(userGroup.Value) : RoleAssignmentsResultLineIdentity.NewMissingUserGroup(group.Item),
            _ => throw new NotSupportedException(),
        };
        var lines = grouped.assignments.Select(assignment =>
        {
            var roleIds = assignment.RoleAssignments.Select(x => x.RoleId).Distinct().ToArray();
            return new AggregatedRoleAssignmentsResultLine(Identity(assignment.RoleIdentity),
                roleIds.Where(roles.ContainsKey).Select(x => roles[x]).ToArray(), roleIds.Where(x => !roles.ContainsKey(x)).ToArray(),
                Array.Empty<RoleEntity>(), assignment.RoleAssignments.All(x => x.State.IsSignatureValid()), FSharpOption<DateTime>.Some(assignment.FirstlyAssignedOn));
        }).ToArray();
        return Task.FromResult(new QuerySpaceAggregatedRoleAssignmentsResult(lines));
    }

    // The members below are called by no built code (the effective permissions evaluator that calls them is out:
    // another version); what they return can't be told from here.

    public Task<UserRolesPerScope> GetAllValidForGroupsAsync(UserGroupId[] userGroups, IEnumerable<RoleKind> additionalRoleKinds) =>
        throw new NotSupportedException();

    public Task<UserRolesPerScope> GetAllValidForUserIdentityAsync(MorphUserIdentityBase userIdentity, IEnumerable<RoleKind> additionalRoleKinds) =>
        throw new NotSupportedException();
}
