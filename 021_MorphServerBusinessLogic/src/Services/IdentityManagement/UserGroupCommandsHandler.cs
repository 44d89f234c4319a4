/*
 * Creates, patches and deletes user groups, each operation inside its own scope from the
 * identity-management database context. Every write path stages repository changes on the scope,
 * commits once, and only then enqueues a domain event on the event bus pipe, so a failed commit
 * publishes nothing. Creation and patching pass any exception to HandleSqlCases together with
 * constraint cases for that operation. Deletions remove a group together with its role
 * assignments. Existing groups are looked up through the query service, using the same scope as
 * the writes that follow.
 */
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.IdentityManagement.Executors;
using Morph.Server.FSLogic.IdentityManagement.Interfaces;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UserIdentities;
using Morph.Server.FSLogic.Models.Users;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UsersManagementModels;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement;

public class UserGroupCommandsHandler : CommandsHandlerBase, IUserGroupCommandsHandler
{
    private readonly IUserGroupsQueryService _userGroupsQueryService;
    private readonly IIdentityManagementDbContext _dbContext;
    private readonly IEventBusPipe<UserGroupCommandsHandler> _eventBusPipe;

    /// <summary>
    /// Each case pairs database error-message fragments with a factory for the domain exception to
    /// throw instead. The first covers a duplicate external object id within a provider, and the
    /// second a duplicate normalized name within a provider.
    /// </summary>
    private readonly ConstraintErrorCase<AddExtUserGroupRequest>[] _addExtUserGroupCases =
    {
        new(new[]
            {
                "UNIQUE constraint failed",
                "IdpId",
                nameof(UserGroupEntity.ExtGroupObjectId)
            },
            static (u, dbScope) =>
                new UserGroupAlreadyLinked("A group with a resolved external id already exists.")),
        new(new[]
            {
                "UNIQUE constraint failed",
                "IdpId",
                "NameNormalized"
            },
            static (u, dbScope) =>
                new UserGroupNameAlreadyUsed("A group with this name is already defined for this provider."))
    };
    /// <summary>
    /// No constraint cases are defined for patching, but the empty array is still handed to
    /// HandleSqlCases.
    /// </summary>
    private readonly ConstraintErrorCase<PatchUserGroupRequest>[] _patchUserGroupCases = [];

    public UserGroupCommandsHandler(IUserGroupsQueryService userGroupsQueryService,
        IIdentityManagementDbContext dbContext, IEventBusPipe<UserGroupCommandsHandler> eventBusPipe)
    {
        _userGroupsQueryService = userGroupsQueryService;
        _dbContext = dbContext;
        _eventBusPipe = eventBusPipe;
    }

    public async Task<UserGroupEntity> AddExtUserGroupAsync(InitiatorContext initiatorContext,
        AddExtUserGroupRequest request, CancellationToken cancellationToken)
    {
        using var scope = _dbContext.CreateScope();
        var initiatorUserRef = UserAccountRefHelper.FromInitiatorContext(initiatorContext);
        try
        {
            // The id is created up front so the same value is both stored and embedded in the
            // search lookup string.
            var userGroupId = UserGroupId.GenerateNew();
            var dbRequest = new AddExtUserGroupDbRequest(userGroupId, request.idPExtGroup.DisplayName,
                request.idPExtGroup.IdPDefinition.IdPId, request.idPExtGroup.GroupObjectId,
                request.idPExtGroup.FullyQualifiedName.SomeIfNotNull(), initiatorUserRef, request.content,
                UserGroupLookupStringComposer.BuildSearchLookup(userGroupId, request.idPExtGroup, request.content));
            var userGroupEntity = scope.UserGroupsRepository.AddExtUserGroup(dbRequest);
            // The commit comes before the event, so a failing commit lands in the catch below and
            // no creation event is sent.
            await scope.CommitAsync().ConfigureAwait(false);
            _eventBusPipe.EnqueueEvent(new UserGroupCreatedEvent(initiatorContext, userGroupEntity));
            return userGroupEntity;
        }
        catch (Exception e)
        {
            // HandleSqlCases returns an exception, and that exception is thrown in place of the
            // caught one.
            throw HandleSqlCases(e, scope, request, _addExtUserGroupCases);
        }
    }

    public async Task<bool> DeleteUserGroupAsync(InitiatorContext initiatorContext,
        DeleteUserGroupRequest deleteUserGroupRequest, CancellationToken cancellationToken)
    {
        using var scope = _dbContext.CreateScope();
        var existingGroup =
            await _userGroupsQueryService.TryFindUserGroupAsync(deleteUserGroupRequest.userGroupId, scope)
                .ConfigureAwait(false);
        // A missing group yields false rather than an exception, so deleting the same id twice is
        // not an error.
        if (existingGroup.IsNone())
        {
            return false;
        }

        scope.UserGroupsRepository.DeleteUserGroup(deleteUserGroupRequest.userGroupId);
        // Role assignments for the group id are removed in the same scope, so both deletions
        // commit or fail together.
        scope.RoleAssignmentsRepository.DeleteAssignments(deleteUserGroupRequest.userGroupId);
        await scope.CommitAsync().ConfigureAwait(false);
        _eventBusPipe.EnqueueEvent(new UserGroupDeletedEvent(initiatorContext, existingGroup.Value));
        return true;
    }

    public async Task<FSharpResult<UserGroupEntity, object>> PatchUserGroupAsync(InitiatorContext initiatorContext,
        PatchUserGroupRequest requestData, CancellationToken cancellationToken)
    {
        using var scope = _dbContext.CreateScope();
        var existingGroup =
            await _userGroupsQueryService.TryFindUserGroupAsync(requestData.userGroupId, scope)
                .ConfigureAwait(false);
        if (existingGroup.IsNone())
        {
            throw new UserGroupNotFound(requestData.userGroupId);
        }

        // The caller-supplied patch action maps the current entity to a result. An error result is
        // returned unchanged before anything is written, so the database is left untouched.
        var patchActionResult = requestData.patchAction(existingGroup.Value);
        if (patchActionResult.IsError)
        {
            return FSharpResult<UserGroupEntity, object>.NewError(patchActionResult.ErrorValue);
        }
        var newInstance = patchActionResult.ResultValue;
        try
        {
            // The lookup string is rebuilt from the existing group combined with the patched
            // instance, so searches reflect the new values.
            var userGroupDbEntity = scope.UserGroupsRepository.UpdateGroup(
                new UpdateUserGroupDbRequest(requestData.userGroupId, newInstance,
                    UserGroupLookupStringComposer.BuildSearchLookup(existingGroup.Value, newInstance.SomeIfNotNull())));
            await scope.CommitAsync().ConfigureAwait(false);
            // The event carries both the pre-patch entity and the stored result, so listeners can
            // compare old and new state.
            _eventBusPipe.EnqueueEvent(
                new UserGroupUpdatedEvent(initiatorContext, existingGroup.Value, userGroupDbEntity));
            return FSharpResult<UserGroupEntity, object>.NewOk(userGroupDbEntity);
        }
        catch (Exception e)
        {
            throw HandleSqlCases(e, scope, requestData, _patchUserGroupCases);
        }
    }

    public async Task<int> MassDeleteUserGroups(InitiatorContext initiatorContext,
        DeleteUserGroupsByIdPRequest request, CancellationToken cancellationToken)
    {
        using var scope = _dbContext.CreateScope();
        // Events are buffered during the loop and enqueued only after the commit, so none are sent
        // if the commit fails.
        var deleteEvents = new List<UserGroupDeletedEvent>();
        foreach (var group in scope.UserGroupsRepository.GetAllByIdP(request.idPId))
        {
            scope.UserGroupsRepository.DeleteUserGroup(group.UserGroupId);
            scope.RoleAssignmentsRepository.DeleteAssignments(group.UserGroupId);
            deleteEvents.Add(new UserGroupDeletedEvent(initiatorContext, group));
        }

        // The commit runs even when the provider has no groups, and the method then returns 0.
        // With three groups, it deletes three groups and their assignments and returns 3.
        await scope.CommitAsync().ConfigureAwait(false);
        foreach (var deleteEvent in deleteEvents)
        {
            _eventBusPipe.EnqueueEvent(deleteEvent);
        }
        
        return deleteEvents.Count;
    }
}
