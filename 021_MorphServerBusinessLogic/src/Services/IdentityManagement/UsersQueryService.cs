/*
 * Answers read-only lookups of user accounts, combining rows from the identity database with an
 * in-memory collection of service users. Each method without a scope parameter opens one with
 * CreateScope, disposes it on return, and delegates to the overload that takes a scope, so a
 * caller holding a scope can run several lookups through it. TryFindUserAsync by id checks service
 * users before the repository, and aggregated lookups join an account with its logins and internal
 * identity read through one scope. Results are computed synchronously and returned as completed
 * tasks.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Linq;
using Morph.FSContracts;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.IdentityManagement;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.Users;
using Morph.Server.FSLogic.Models.UsersManagementModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement
{
    /// <inheritdoc cref="IUsersQueryService" />
    public class UsersQueryService : IUsersQueryService
    {
        private readonly IIdentityManagementDbContext _dbContext;
        private readonly IServiceUsersCollection _serviceUsersCollection;

        public UsersQueryService(
            IIdentityManagementDbContext dbContext,
            IServiceUsersCollection serviceUsersCollection)
        {
            this._dbContext = dbContext ?? throw new ArgumentNullException(nameof(dbContext));
            this._serviceUsersCollection = serviceUsersCollection;
        }

        /// <summary>
        /// Looks up the name in the repository only; unlike the id lookup below, service users are
        /// not consulted.
        /// </summary>
        public Task<FSharpOption<UserAccountEntity>> TryFindUserAsync(UserName userName)
        {
            using var db = _dbContext.CreateScope();
            
            return Task.FromResult(
                db.UsersRepository.GetByUserName(userName)
                );
        }

        /// <summary>
        /// Service users take precedence: when the collection has an entry for userId it is
        /// returned and the repository is not queried. The scope must be non-null and stays owned
        /// by the caller.
        /// </summary>
        public Task<FSharpOption<UserAccountEntity>> TryFindUserAsync(UserId userId, IIdentityManagementDbScope scope)
        {
            if (scope == null)
            {
                throw new ArgumentNullException(nameof(scope));
            }

            // First try to get from service users collection
            var serviceUser = _serviceUsersCollection.TryGetUser(userId);
            if (OptionExt.IsSome(serviceUser))
            {
                return Task.FromResult(serviceUser);
            }

            // Fall back to repository
            return Task.FromResult(
                scope.UsersRepository.GetById(userId)
                );
        }

        /// <summary>
        /// Disposing the scope on return works because the overload builds its result before
        /// returning a completed task.
        /// </summary>
        public Task<FSharpOption<UserAccountEntity>> TryFindUserAsync(UserId userId)
        {
            using var db = _dbContext.CreateScope();

            return TryFindUserAsync(userId, db);
        }

        /// <summary>
        /// A null input yields None rather than an exception. The UserName case goes straight to
        /// the repository, while the Id case goes through TryFindUserAsync, so only id resolution
        /// can return a service user; any other case throws NotSupportedException.
        /// </summary>
        public async Task<FSharpOption<UserAccountEntity>> TryResolveUserAsync(ResolvableUser user)
        {
            if (user == null)
            {
                return FSharpOption<UserAccountEntity>.None;
            }

            using var scope = _dbContext.CreateScope();

            var userAsUserName = user as ResolvableUser.UserName;
            if (userAsUserName != null)
            {
                return scope.UsersRepository.GetByUserName(UserName.FromString((userAsUserName).userName));
            }

            var userAsId = user as ResolvableUser.Id;
            if (userAsId != null)
            {
                return await TryFindUserAsync(userAsId.id, scope);
            }

            throw new NotSupportedException("Unsupported user type");
        }

        /// <summary>
        /// The scope is disposed on return, after the overload has already built its result.
        /// </summary>
        public Task<FSharpOption<UserAggregatedRoot>> TryFindAggregatedUser(UserId userId)
        {
            using var db = _dbContext.CreateScope();

            return TryFindAggregatedUser(userId, db);
        }

        /// <summary>
        /// Resolves the name to an id through the repository, then builds the aggregate in the same
        /// scope; a name that matches no account yields None.
        /// </summary>
        public async Task<FSharpOption<UserAggregatedRoot>> TryFindAggregatedUser(UserName userName)
        {
            using var scope = _dbContext.CreateScope();

            var userModelFsOption = scope.UsersRepository.GetByUserName(userName);
            if (OptionModule.IsNone(userModelFsOption))
            {
                return FSharpOption<UserAggregatedRoot>.None;
            }

            return await this.TryFindAggregatedUser(userModelFsOption.Value.UserId, scope).ConfigureAwait(false);
        }

        public Task<Dictionary<UserId, UserAggregatedRoot>> FindManyAggregatedUsers(UserId[] userIds)
        {
            using var db = _dbContext.CreateScope();

            return FindManyAggregatedUsers(userIds, db);
        }

        /// <summary>
        /// Starts from every repository account keyed by UserId, then overlays service users, so a
        /// service user with the same id replaces the database record. ToDictionary throws if the
        /// repository returns two accounts with one UserId.
        /// </summary>
        public Task<IDictionary<UserId, UserAccountEntity>> GetAllUsers()
        {
            using var db = _dbContext.CreateScope();

            var serviceUser = _serviceUsersCollection.GetAsDict();

            IDictionary<UserId, UserAccountEntity> all = db.UsersRepository.GetAll()
                .ToDictionary(x => x.UserId, x => x);

            foreach (var kvp in serviceUser)
            {
                all[kvp.Key] = kvp.Value;
            }

            return Task.FromResult(all);
        }

        /// <summary>
        /// Reads accounts, logins and internal identities for all ids with one repository call
        /// each, then joins them in memory. Ids without an account are absent from the result, and
        /// service users are not consulted.
        /// </summary>
        public Task<Dictionary<UserId, UserAggregatedRoot>> FindManyAggregatedUsers(UserId[] userIds, IIdentityManagementDbScope scope)
        {

            if (scope == null)
            {
                throw new ArgumentNullException(nameof(scope));
            }
            var results = new Dictionary<UserId, UserAggregatedRoot>();

            var userAccountEntities = scope.UsersRepository.GetByIds(userIds);
            // A lookup yields an empty sequence for a missing key, so a user with no logins gets
            // an empty array rather than an error.
            var userLoginEntitiesLookup = scope.UserLoginsRepository.GetUsersLogins(userIds)
                .ToLookup(x => x.UserId);

            // A second internal identity for the same UserId would make ToDictionary throw.
            var userIntIdentitiesDictionary = scope.UserIntIdentitiesRepository.GetUsersIntIdentity(userIds)
                .ToDictionary(x => x.UserId, x => x);

            foreach (var userAccountEntity in userAccountEntities)
            {
                // On a miss TryGetValue leaves intIdentifierEntity at its default, which is then
                // passed through SomeIfNotNull.
                userIntIdentitiesDictionary.TryGetValue(userAccountEntity.UserId, out var intIdentifierEntity);
                var loginEntities = userLoginEntitiesLookup[userAccountEntity.UserId].ToArray();
                

                var aggregatedUser = UserAggregatedRoot.From(userAccountEntity, intIdentifierEntity.SomeIfNotNull(), loginEntities);
                // Indexer assignment means a repeated account for one UserId overwrites the
                // earlier entry instead of throwing.
                results[userAccountEntity.UserId] = aggregatedUser;
            }

            return Task.FromResult(results);
        }

        /// <summary>
        /// Reads the account only from the repository, so service users never produce an aggregate
        /// here; when it exists, its logins and internal identity are read through the same scope.
        /// </summary>
        public Task<FSharpOption<UserAggregatedRoot>> TryFindAggregatedUser(UserId userId, IIdentityManagementDbScope scope)
        {
            if (scope == null)
            {
                throw new ArgumentNullException(nameof(scope));
            }

            var userAccountFs = scope.UsersRepository.GetById(userId);
            if (OptionModule.IsNone(userAccountFs))
            {
                return Task.FromResult(FSharpOption<UserAggregatedRoot>.None);
            }

            var loginss = scope.UserLoginsRepository.GetUserLogins(userId);
            var intIdentity = scope.UserIntIdentitiesRepository.GetUserIntIdentity(userId);

            return Task.FromResult(FSharpOption<UserAggregatedRoot>.Some(UserAggregatedRoot.From(userAccountFs.Value, intIdentity, loginss)));
        }
    }
}
