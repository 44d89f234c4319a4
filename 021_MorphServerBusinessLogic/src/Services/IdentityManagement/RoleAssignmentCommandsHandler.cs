using Morph.FSContracts;
using Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;
using Morph.Server.FSLogic.IdentityManagement;
using Morph.Server.FSLogic.IdentityManagement.Executors;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.Users;
using Morph.Server.FSLogic.Models.UsersManagementModels;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement;

/// <summary>
/// Writes the roles users and groups hold in the spaces (the RoleAssignments of the identities database): a set
/// replaces what the user or group held in the space, with roles of that space only.
/// </summary>
public class RoleAssignmentCommandsHandler : CommandsHandlerBase, IRoleAssignmentCommandsHandler
{
    private readonly IIdentityManagementDbContext _dbContext;

    public RoleAssignmentCommandsHandler(IIdentityManagementDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public Task<GroupedRoleAssignment> SetUserRoleAssignmentAsync(InitiatorContext initiatorContext, SetUserRoleAssignment requestData, CancellationToken cancellationToken) =>
        SetAsync(RoleIdentity.NewUser(requestData.userId), requestData.spaceName, requestData.roleIds);

    public Task<GroupedRoleAssignment> SetUserGroupRoleAssignmentAsync(InitiatorContext initiatorContext, SetUserGroupRoleAssignment requestData, CancellationToken cancellationToken) =>
        SetAsync(RoleIdentity.NewGroup(requestData.userGroupId), requestData.spaceName, requestData.roleIds);

    /// <summary>
    /// Gives the new user the default role of each space named; a space without a default role is passed over,
    /// so the count may be lower than the spaces named.
    /// </summary>
    public async Task<int> EnrollUserIntoMultipleSpacesAsync(InitiatorContext initiatorContext, EnrollUserMultipleSpaces command, CancellationToken cancellationToken)
    {
        using var dbScope = _dbContext.CreateScope();
        var enrolled = 0;
        foreach (var spaceName in command.spaceNames)
        {
            var roleScope = RoleScope.ForSpace(spaceName);
            var defaultRole = dbScope.RolesRepository.GetDefaultRole(roleScope);
            if (defaultRole.IsNone())
                continue;
            dbScope.RoleAssignmentsRepository.Set(new SetRoleAssignmentsDbCommand(RoleIdentity.NewUser(command.userId), roleScope,
                [defaultRole.Value.RoleId], DateTime.UtcNow));
            enrolled++;
        }

        await dbScope.CommitAsync().ConfigureAwait(false);
        return enrolled;
    }

    public Task<int> DeleteUserRoleAssignmentAsync(InitiatorContext initiatorContext, DeleteUserRoleAssignment requestData, CancellationToken cancellationToken) =>
        DeleteAsync(dbScope => dbScope.RoleAssignmentsRepository.Delete(RoleScope.ForSpace(requestData.spaceName), RoleIdentity.NewUser(requestData.userId)));

    public Task<int> DeleteUserGroupRoleAssignmentAsync(InitiatorContext initiatorContext, DeleteUserGroupRoleAssignment requestData, CancellationToken cancellationToken) =>
        DeleteAsync(dbScope => dbScope.RoleAssignmentsRepository.Delete(RoleScope.ForSpace(requestData.spaceName), RoleIdentity.NewGroup(requestData.userGroupId)));

    public Task<int> DeleteEntireSpaceRoleAssignmentsAsync(InitiatorContext initiatorContext, DeleteEntireSpaceRoleAssignments requestData, CancellationToken cancellationToken) =>
        DeleteAsync(dbScope => dbScope.RoleAssignmentsRepository.DeleteAll(RoleScope.ForSpace(requestData.spaceName)));

    public Task<int> DeleteUserGroupAssignmentInAllSpacesAsync(InitiatorContext initiatorContext, DeleteUserGroupRoleAssignmentAllSpaces requestData, CancellationToken cancellationToken) =>
        DeleteAsync(dbScope => dbScope.RoleAssignmentsRepository.DeleteAssignments(requestData.userGroupId));

    /// <summary>
    /// Every role named must be a role of the space; an unknown one is refused (RoleNotFound) and nothing is written.
    /// </summary>
    private async Task<GroupedRoleAssignment> SetAsync(RoleIdentity assignee, string spaceName, RoleId[] roleIds)
    {
        using var dbScope = _dbContext.CreateScope();
        var roleScope = RoleScope.ForSpace(spaceName);
        var known = dbScope.RolesRepository.GetByIds(roleScope, roleIds).Select(x => x.RoleId).ToHashSet();
        var unknown = roleIds.FirstOrDefault(x => !known.Contains(x));
        if (unknown is not null)
            throw new RoleNotFound(unknown);

        var assignment = dbScope.RoleAssignmentsRepository.Set(new SetRoleAssignmentsDbCommand(assignee, roleScope, roleIds, DateTime.UtcNow));
        await dbScope.CommitAsync().ConfigureAwait(false);
        return assignment;
    }

    private async Task<int> DeleteAsync(Func<IIdentityManagementDbScope, int> delete)
    {
        using var dbScope = _dbContext.CreateScope();
        var deleted = delete(dbScope);
        await dbScope.CommitAsync().ConfigureAwait(false);
        return deleted;
    }
}
