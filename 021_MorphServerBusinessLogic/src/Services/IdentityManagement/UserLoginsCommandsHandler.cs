/*
 * Adds, upgrades and deletes a user's external logins. Each public method opens one database scope
 * and loads the aggregated user through the query service within it. It then writes the login
 * change, rebuilds the user's provider id set and search lookup through UpdateUserProviders,
 * commits, and only after that enqueues an event. The add and upgrade paths pass write failures to
 * the base class's HandleSqlCases with the unique-constraint cases below, so known constraint
 * messages become domain exceptions. When the user has an internal identity, the internal IdP id
 * always stays in the provider set.
 */
using Microsoft.FSharp.Core;

using Morph.FSContracts;
using Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Extensions;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.IdentityManagement.Executors;
using Morph.Server.FSLogic.IdentityManagement.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UsersManagementModels;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;
using Morph.WebHook.ApiModels;
using Morph.WebHook.Client;
using System.IO.Abstractions;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement
{
    public class UserLoginsCommandsHandler(IUsersQueryService usersQueryService, IEventBusPipe<UserLoginsCommandsHandler> eventBusPipe, IIdentityManagementDbContext dbContext) : CommandsHandlerBase, IUserLoginsCommandsHandler
    {
        private readonly IUsersQueryService _usersQueryService = usersQueryService;
        private readonly IEventBusPipe<UserLoginsCommandsHandler> _eventBusPipe = eventBusPipe;
        private readonly IIdentityManagementDbContext _dbContext = dbContext;

        /// <summary>
        /// Each case pairs message fragments with a factory for the domain exception that
        /// HandleSqlCases may return. By the columns named, the first covers a second login for one
        /// provider on the same user. The other two cover an external identity already held by
        /// another user, by strict object id and by deferred object id respectively.
        /// </summary>
        private readonly ConstraintErrorCase<UserAccountEntity>[] _addUserLoginCases = [
            new(["UNIQUE constraint failed", "UserId", "IdpId"], (u, dbScope) => new UserAlreadyHasSpecifiedProviderLogin($"User '{u.UserName.AsString()}' already has an external login with the specified provider.")),
            new(["UNIQUE constraint failed", "IdpId", "UserObjectId"], (u, dbScope) => new IdentityAlreadyLinkedToAnotherUserException("External identity already linked to another user.")),
            new(["UNIQUE constraint failed", "IdpId", "DeferredLinkObjectIdNormalized"], (u, dbScope) => new IdentityAlreadyLinkedToAnotherUserException("This external identity is already linked to another user.")),
            ];

        /// <summary>
        /// Links an external identity with a strict object id to an existing user. It throws
        /// UserAccountNotFound when the user is absent.
        /// </summary>
        public async Task<UserLoginEntity> AddUserLoginAsync(InitiatorContext initiatorContext, 
            CreateUserLogin request, 
            CancellationToken cancellationToken)
        {
            using IIdentityManagementDbScope scope = _dbContext.CreateScope();

            // The user is read through the same scope that later writes and commits, so the read
            // and the writes share one unit of work.
            FSharpOption<FSLogic.Models.Users.UserAggregatedRoot> get = await _usersQueryService.TryFindAggregatedUser(request.userId, scope).ConfigureAwait(false);
            if (FSharpOption<FSLogic.Models.Users.UserAggregatedRoot>.get_IsNone(get))
            {
                throw new UserAccountNotFound(request.userId);
            }

            var extUser = request.extUser;
            var aggregatedUser = get.Value;

            // Rejects a second login for a provider the user already has, before any write. A
            // duplicate that slips past this check is still caught by the unique-constraint cases
            // in the catch below.
            if (aggregatedUser.AllUserLogins.Any(x => x.IdPId.Equals(extUser.IdPDefinition.IdPId)))
            {
                throw new UserAlreadyHasSpecifiedProviderLogin("The user already has external login with the specified provider.");
            }

            var initiator = UserAccountRefHelper.FromInitiatorContext(initiatorContext);
            var addUserLoginDbRequest = new AddUserLoginDbRequest(extUser.IdPDefinition.IdPId, 
                request.userId, 
                UserLoginId.GenerateNew(),
                UserObjectId: extUser.UserObjectId, 
                request.extUser.DeferredUserObjectId, 
                request.notes, 
                request.extUser.FullyQualifiedName, 
                initiator);

            // Builds the full provider set after the add, with the HashSet removing repeats. For
            // example, logins for A and B plus a new C, with an internal identity, give {A, B, C,
            // internal IdP}.
            var idPIds = new HashSet<IdPId>(aggregatedUser.AllUserLogins.Select(x => x.IdPId)) { extUser.IdPDefinition.IdPId };
            aggregatedUser.IntIdentity.MatchSome(x => {
                idPIds.Add(WellKnownIdPId.IntIdPId);
            });


            try
            {
                var addedUserLoginEntity = scope.UserLoginsRepository.AddUserLogin(addUserLoginDbRequest);
                // The search lookup is recomputed from the loaded aggregate plus the just-added
                // login entity, because the aggregate was read before the insert.
                var updateProvider = new UpdateUserProvidersDbRequest(request.userId, idPIds.ToArray(), UserAccountLookupStringComposer.BuildSearchLookup(aggregatedUser, FSharpOption<UserAccountContent>.None, addedUserLoginEntity.SomeIfNotNull(), FSharpOption<UserLoginId>.None));
                var updatedUserAccount = scope.UsersRepository.UpdateUserProviders(updateProvider);    

                // Commit happens before the event is enqueued, so subscribers are only notified of
                // a change that was actually saved.
                await scope.CommitAsync().ConfigureAwait(false);

                _eventBusPipe.EnqueueEvent(new UserLoginAddedEvent(initiatorContext, updatedUserAccount, addedUserLoginEntity));

                return addedUserLoginEntity;
            }
            catch (Exception ex)
            {
                // HandleSqlCases returns an exception, which is thrown here. Per the cases above,
                // a matching constraint message yields the mapped domain exception.
                throw base.HandleSqlCases(ex, scope, aggregatedUser.User, _addUserLoginCases);
            }
        }
        /// <summary>
        /// Same flow as AddUserLoginAsync, but the login carries only a deferred object id and no
        /// strict one. UpgradeToStrictUserLogin can later fill in the strict id.
        /// </summary>
        public async Task<UserLoginEntity> AddDeferredUserLogin(InitiatorContext initiatorContext, 
            CreateDeferredUserLogin command, 
            CancellationToken cancellationToken)
        {
            using IIdentityManagementDbScope scope = _dbContext.CreateScope();

            FSharpOption<FSLogic.Models.Users.UserAggregatedRoot> get = await _usersQueryService.TryFindAggregatedUser(command.userId, scope).ConfigureAwait(false);
            if (FSharpOption<FSLogic.Models.Users.UserAggregatedRoot>.get_IsNone(get))
            {
                throw new UserAccountNotFound(command.userId);
            }

            var aggregatedUser = get.Value;

            if (aggregatedUser.AllUserLogins.Any(x => x.IdPId.Equals(command.idPIdDefinition.IdPId)))
            {
                throw new UserAlreadyHasSpecifiedProviderLogin("The user already has external login with the specified provider.");
            }

            var initiator = UserAccountRefHelper.FromInitiatorContext(initiatorContext);
            // The strict UserObjectId is explicitly None, and the deferred id becomes an option
            // via SomeIfNotNull. The third constraint case, on the deferred column, guards this
            // path.
            var addUserLoginDbRequest = new AddUserLoginDbRequest(command.idPIdDefinition.IdPId, 
                command.userId, 
                UserLoginId.GenerateNew(),
                UserObjectId: Microsoft.FSharp.Core.FSharpOption<FSLogic.Models.StrictIdPObjectId>.None,
                DeferredIdPObjectId:command.deferredUserObjectId.SomeIfNotNull(),
                command.notes, 
                command.userPrincipalName, 
                initiator);

            var idPIds = new HashSet<IdPId>(aggregatedUser.AllUserLogins.Select(x => x.IdPId)) { command.idPIdDefinition.IdPId };
            aggregatedUser.IntIdentity.MatchSome(x => {
                idPIds.Add(WellKnownIdPId.IntIdPId);
            });

            try
            {
                var addedUserLoginEntity = scope.UserLoginsRepository.AddUserLogin(addUserLoginDbRequest);
                var updateProvider = new UpdateUserProvidersDbRequest(command.userId, idPIds.ToArray(), UserAccountLookupStringComposer.BuildSearchLookup(aggregatedUser, FSharpOption<UserAccountContent>.None, addedUserLoginEntity.SomeIfNotNull(), FSharpOption<UserLoginId>.None));
                var updatedUserAccount = scope.UsersRepository.UpdateUserProviders(updateProvider);           
                await scope.CommitAsync().ConfigureAwait(false);
                
                _eventBusPipe.EnqueueEvent(new UserLoginAddedEvent(initiatorContext, updatedUserAccount, addedUserLoginEntity));


                return addedUserLoginEntity;
            }
            catch (Exception ex)
            {
                throw base.HandleSqlCases(ex, scope, aggregatedUser.User, _addUserLoginCases);
            }
        }

        /// <summary>
        /// Turns an existing deferred login into a strict one. There is no duplicate-provider
        /// pre-check, because the login is expected to exist already. No event is enqueued on this
        /// path.
        /// </summary>
        public async Task<UserLoginEntity> UpgradeToStrictUserLogin(InitiatorContext initiatorContext, 
            UpgradeToStrictUserLogin command, 
            CancellationToken cancellationToken)
        {
            using IIdentityManagementDbScope scope = _dbContext.CreateScope();

            FSharpOption<FSLogic.Models.Users.UserAggregatedRoot> get = await _usersQueryService.TryFindAggregatedUser(command.userId, scope).ConfigureAwait(false);
            if (FSharpOption<FSLogic.Models.Users.UserAggregatedRoot>.get_IsNone(get))
            {
                throw new UserAccountNotFound(command.userId);
            }

            var aggregatedUser = get.Value;

            var cmd = new UpgradeUserLoginToStrictDbCommand(command.userId,
                command.userLoginId,
                command.idPId,
                command.deferredUserObjectId,
                command.newStrictIdPObjectId,
                command.newUserPrincipalName);

            // Adding command.idPId normally changes nothing, since the upgraded login's provider
            // is already among AllUserLogins.
            var idPIds = new HashSet<IdPId>(aggregatedUser.AllUserLogins.Select(x => x.IdPId)) { command.idPId };
            aggregatedUser.IntIdentity.MatchSome(x => {
                idPIds.Add(WellKnownIdPId.IntIdPId);
            });

            try
            {
                var upgradedUserLoginEntity = scope.UserLoginsRepository.UpgradeToStrictLogin(cmd);
                var updateProvider = new UpdateUserProvidersDbRequest(command.userId, idPIds.ToArray(), UserAccountLookupStringComposer.BuildSearchLookup(aggregatedUser, FSharpOption<UserAccountContent>.None, upgradedUserLoginEntity.SomeIfNotNull(), FSharpOption<UserLoginId>.None));
                // Only the provider and lookup update matters here, so the updated account is
                // discarded.
                _ = scope.UsersRepository.UpdateUserProviders(updateProvider);            
                await scope.CommitAsync().ConfigureAwait(false);

                return upgradedUserLoginEntity;
            }
            catch (Exception ex)
            {
                // Reuses the add cases, so a strict id already linked to another user surfaces as
                // IdentityAlreadyLinkedToAnotherUserException.
                throw base.HandleSqlCases(ex, scope, aggregatedUser.User, _addUserLoginCases);
            }
        }

        /// <summary>
        /// Deletes one login inside the caller's scope without committing, so the caller decides
        /// when to commit. It returns the user and the deleted login, or None when no row was
        /// removed.
        /// </summary>
        private async Task<(UserAccountEntity, FSharpOption<UserLoginEntity>)> InternallyDeleteUserLoginAsync(IIdentityManagementDbScope scope, InitiatorContext initiatorContext, UserId userId, UserLoginId userLoginId)
        {
            FSharpOption<FSLogic.Models.Users.UserAggregatedRoot> get = await _usersQueryService.TryFindAggregatedUser(userId, scope).ConfigureAwait(false);
            if (FSharpOption<FSLogic.Models.Users.UserAggregatedRoot>.get_IsNone(get))
            {
                throw new UserAccountNotFound(userId);
            }

            var aggregatedUser = get.Value;

            FSharpOption<UserLoginEntity> deletedUserLogin = scope.UserLoginsRepository.DeleteUserLogin(new DeleteUserLoginDbRequest(userId, userLoginId));
            // When nothing was deleted, the provider set and lookup are left untouched and the
            // unchanged user is returned.
            if (FSharpOption<UserLoginEntity>.get_IsNone(deletedUserLogin))
            {
                return (aggregatedUser.User, FSharpOption<UserLoginEntity>.None);
            }

            // Recomputes providers without the deleted login's IdP. For example, logins A and B
            // with B deleted give {A}, plus the internal IdP if an internal identity exists.
            var idPIds = new HashSet<IdPId>(aggregatedUser.AllUserLogins.Select(x => x.IdPId));
            idPIds.Remove(deletedUserLogin.Value.IdPId);
            aggregatedUser.IntIdentity.MatchSome(x => {
                idPIds.Add(WellKnownIdPId.IntIdPId);
            });
            // The deleted login's id is passed so the rebuilt lookup leaves that login out, since
            // the aggregate still contains it.
            var updateProvider = new UpdateUserProvidersDbRequest(userId, idPIds.ToArray(), UserAccountLookupStringComposer.BuildSearchLookup(aggregatedUser, FSharpOption<UserAccountContent>.None, FSharpOption<UserLoginEntity>.None, deletedUserLogin.OptionMap(x => x.UserLoginId)));

            var user = scope.UsersRepository.UpdateUserProviders(updateProvider);            

            return (user, deletedUserLogin);
        }

        /// <summary>
        /// Removes every login of one IdP across all users in a single scope and commit. It returns
        /// how many logins were actually deleted.
        /// </summary>
        public async Task<int> DeleteUserLoginsByIdPAsync(InitiatorContext initiatorContext, 
            DeleteUserLoginsByIdP request, 
            CancellationToken cancellationToken)
        {
            using IIdentityManagementDbScope scope = _dbContext.CreateScope();

            var userLoginsEntities = scope.UserLoginsRepository.QueryUserLoginsByIdP(request.idPId);

            // An IdP with no logins returns 0 without committing or raising events.
            if (userLoginsEntities.Length == 0) return 0;
            var events = new List<UserLoginDeletedEvent>();

            foreach (var ent in userLoginsEntities)
            {
                // Each login is deleted through the shared scope. A missing user throws and aborts
                // the whole batch before the commit.
                var (userAccountEntity, deletedUserLoginOption) = await InternallyDeleteUserLoginAsync(scope, initiatorContext, ent.UserId, ent.UserLoginId);

                if (FSharpOption<UserLoginEntity>.get_IsSome(deletedUserLoginOption))
                {
                    events.Add(new (initiatorContext, userAccountEntity, deletedUserLoginOption.Value));
                }
            }        

            // One commit covers every deletion. Events are collected first and enqueued only after
            // it succeeds.
            await scope.CommitAsync().ConfigureAwait(false);

            foreach (var evt in events)
            {           
                _eventBusPipe.EnqueueEvent(evt);
            }

            return events.Count;
        }
        /// <summary>
        /// Deletes one login and returns true only if a row was removed. The commit runs even when
        /// nothing was deleted, and no event is raised in that case.
        /// </summary>
        public async Task<bool> DeleteUserLoginAsync(InitiatorContext initiatorContext, 
            DeleteUserLogin request, 
            CancellationToken cancellationToken)
        {
            using IIdentityManagementDbScope scope = _dbContext.CreateScope();


            var (userAccountEntity, deletedUserLoginOption) = await InternallyDeleteUserLoginAsync(scope, initiatorContext, request.userId, request.userLoginId);
           
            await scope.CommitAsync().ConfigureAwait(false);

            if (FSharpOption<UserLoginEntity>.get_IsSome(deletedUserLoginOption))
            {
                _eventBusPipe.EnqueueEvent(new UserLoginDeletedEvent(initiatorContext, userAccountEntity, deletedUserLoginOption.Value));
                return true;
            }

            return false;
        }
    }
}
