/*
 * Changes a user account's permission configuration and announces the change on the event bus. One
 * database scope covers the whole call. The aggregated user is loaded through the query service in
 * that scope and checked for existence and a legal state. The permissions are then written and
 * committed, and only after a successful commit is an update event enqueued. Extra authorization
 * is demanded only when the web-admin flag would actually change.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.Models.Users;
using Morph.Server.FSLogic.Models.UsersManagementModels;
using UserPermissionsCommandsHandlerContract = Morph.Server.FSLogic.IdentityManagement.Interfaces.IUserPermissionsCommandsHandler;
using UserDbContext = Morph.Server.FSLogic.Interfaces.IIdentityManagementDbContext;
using UserDbScope = Morph.Server.FSLogic.Interfaces.IIdentityManagementDbScope;
using IUsersQueryService = Morph.Server.FSLogic.Interfaces.IUsersQueryService;
using Morph.Server.FSLogic.Interfaces;
using AuthorizationService = Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces.IAuthorizationService;
using UpdateUserPermissionsDbRequest = Morph.Server.FSLogic.Models.UsersRepositoryDbRequests.UpdateUserPermissionsDbRequest;
using UserAccountExceptions = Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;
using Morph.Server.FSLogic.Exceptions;
using Morph.FSContracts;


namespace Morph.Server.BusinessLogic.Services.IdentityManagement
{
    public class UserPermissionsCommandsHandler :  UserPermissionsCommandsHandlerContract
    {
        private readonly IUsersQueryService _usersQueryService; 
        private readonly UserDbContext _dbContext;
        private readonly AuthorizationService _authorizationService;
        private readonly IEventBusPipe<UserPermissionsCommandsHandler> _eventBusPipe;

        public UserPermissionsCommandsHandler(
            IUsersQueryService usersQueryService,
            UserDbContext dbContext,
            AuthorizationService authorizationService,
            IEventBusPipe<UserPermissionsCommandsHandler> eventBusPipe
        )
        {
            _usersQueryService = usersQueryService;
            _dbContext = dbContext;
            _authorizationService = authorizationService;
            _eventBusPipe = eventBusPipe;
        }


        public async Task<UserAccountEntity> SetUserPermissionsAsync(
            InitiatorContext initiatorContext,     
            SetUserPermissionsRequest request,
            System.Threading.CancellationToken cancellationToken 
        )
        {
            using UserDbScope scope = _dbContext.CreateScope();

            // Built up front from the request, so it can be compared with the stored configuration
            // and then written as is.
            UserPermissionConfiguration requestedPermissionConfiguration = 
                new UserPermissionConfiguration(request.serverWide);
            // Passing this scope makes the read share the same scope that the update below writes
            // through and commits.
            FSharpOption<UserAggregatedRoot> mbExistingUser = 
                await _usersQueryService.TryFindAggregatedUser(request.userId, scope)
                    .ConfigureAwait(false);
            if (OptionExt.IsNone(mbExistingUser))
            {
                throw new UserAccountExceptions.UserAccountNotFound(request.userId);
            }
            UserAggregatedRoot existingUser = mbExistingUser.Value;
            // An illegal aggregated state stops the call before any write is made.
            if (existingUser.AggregatedState.IsIllegal)
            {
                throw new UserAccountExceptions.WrongUserAccountStateException("User aggregated account state is Illegal");
            }

            // The elevation check runs only on a change. A stored false with a requested true, or
            // a stored true with a requested false, needs ElevateUserToWebAdmin, while equal
            // values skip the check.
            if (existingUser.User.UserPermissionConfiguration.ServerAdminViaWeb != requestedPermissionConfiguration.ServerAdminViaWeb)
            {
                AuthorizationResult checkUserOpResult = await _authorizationService.AuthorizeAsync(
                    initiatorContext,
                    UserOperations.ElevateUserToWebAdmin,
                    cancellationToken
                );
                if (!checkUserOpResult.Succeeded)
                {
                    // A failed check becomes the handler's own InsufficientUserModifyPermissions,
                    // not the exception the authorization result would produce.
                    throw new UserAccountExceptions.InsufficientUserModifyPermissions(
                        "You must be logged in via Hub Monitor to change this setup.");
                }
            }

            var updateRequest = new UpdateUserPermissionsDbRequest(request.userId, 
                requestedPermissionConfiguration);
            UserAccountEntity userDbEntity = scope.UsersRepository.UpdateUserPermissions(updateRequest);
            // The commit comes before the event, so a failed commit throws before anything is
            // enqueued.
            await scope.CommitAsync().ConfigureAwait(false);
            
            // Enqueue an event
            UserAccountUpdatedEvent initEvent = new UserAccountUpdatedEvent(
                initiatorContext, 
                existingUser.User, 
                userDbEntity);
            // The event carries both the user as it was before the update and the entity the
            // repository returned, so both states reach its consumers.
            _eventBusPipe.EnqueueEvent(initEvent);

            return userDbEntity;
        }
    }
}
