/*
 * Applies one requested account state to a set of users inside a single database scope and returns
 * how many accounts were changed. Users are loaded as aggregates and filtered. Each remaining user
 * gets the new state and a rebuilt search lookup, is written through the scope's users repository,
 * and has an update event queued. All writes are committed together after the loop.
 */
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UsersManagementModels;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;
using Morph.Server.FSLogic.IdentityManagement.Executors;
using Morph.Server.FSLogic.IdentityManagement.Models.Users;
using Morph.Server.FSLogic.IdentityManagement.Interfaces;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement;

public class UserAccountBatchOperationsCommandsHandler : CommandsHandlerBase, IUserAccountBatchOperationsCommandsHandler
{
    #region Dependencies
    private readonly IUsersQueryService _usersQueryService;
    private readonly IIdentityManagementDbContext _dbContext;
    private readonly IEventBusPipe<UserAccountBatchOperationsCommandsHandler> _eventBusPipe;
    #endregion
    public UserAccountBatchOperationsCommandsHandler(IUsersQueryService usersQueryService, IIdentityManagementDbContext dbContext, IEventBusPipe<UserAccountBatchOperationsCommandsHandler> eventBusPipe)
    {
        _usersQueryService = usersQueryService;
        _dbContext = dbContext;
        _eventBusPipe = eventBusPipe;
    }

    public async Task<int> MassUserAccountStateChange(
        InitiatorContext initiatorContext,
        BatchUserAccountStateChangeRequest stateChangeRequest,
        CancellationToken cancellationToken)
    {
        var totalUpdated = 0;
        using (var scope = _dbContext.CreateScope())
        {
            // Every requested id is resolved to an aggregated user up front, before any update is
            // issued in this scope.
            var allUsers = await _usersQueryService.FindManyAggregatedUsers(stateChangeRequest.userIds).ConfigureAwait(false);
            
            foreach (var userKeyValue in allUsers)
            {
                var userRoot = userKeyValue.Value;
                // Only users whose aggregated state is the Verified case are touched; for any
                // other case the cast gives null and the user is skipped.
                var accountState = (userRoot.AggregatedState as UserAccountValidatableState.Verified);
                if (accountState is null) continue;
                // A user whose verified state already equals the requested state is skipped, so it
                // neither counts toward the total nor raises an event.
                if(accountState.Item.Equals(stateChangeRequest.state)) continue;
                
                var content = userRoot.User.GetUserAccountContent().WithState(stateChangeRequest.state);

                // Moving the initiator's own account from active to suspended is skipped rather
                // than thrown, so the rest of the batch still proceeds.
                if (accountState.GetStateRaw().IsActive && content.state.IsSuspended &&
                    initiatorContext.UserIdentity.UserId.Equals(userRoot.UserId))
                {
                    //skip account suspension for itself
                    continue;
                }
                
                // The search lookup is rebuilt from the new content, with no login entity or login
                // id supplied.
                var searchLookup = UserAccountLookupStringComposer.BuildSearchLookup(userRoot, content.SomeIfNotNull(),
                    FSharpOption<UserLoginEntity>.None, FSharpOption<UserLoginId>.None);

                var userEntityRecord = scope.UsersRepository
                    .UpdateUser(
                        new UpdateUserAccountDbRequest(userRoot.User.UserId, content, searchLookup));

                // The event carries the user as loaded before the change and the record returned
                // by the update.
                _eventBusPipe.EnqueueEvent(new UserAccountUpdatedEvent(initiatorContext, userRoot.User, userEntityRecord));

                // Counts only users that reached the update; for example, three ids with one
                // non-verified and one already in the target state give 1.
                totalUpdated++;
            }
            
            // One commit covers every update in the loop, so nothing from the batch is committed
            // before the loop finishes.
            await scope.CommitAsync().ConfigureAwait(false);
        }

        return totalUpdated;
    }
}
