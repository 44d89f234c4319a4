/*
 * Looks up user groups by id, by a batch of ids, by identity-provider object id, and by a
 * free-text search with paging. The id lookups come in pairs: the overload that takes a caller's
 * scope does the work, and the scope-less overload opens its own scope, delegates to it and
 * disposes the scope on return. The search goes through native SQL instead of the repository. It
 * builds a command from search tokens and maps each row back into a UserGroupEntity through
 * UserGroupMapper, using the signature key from configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.UsersManagementModels;
using IUserGroupsQueryService = Morph.Server.FSLogic.Interfaces.IUserGroupsQueryService;
using UserDbContext = Morph.Server.FSLogic.Interfaces.IIdentityManagementDbContext;
using UserDbScope = Morph.Server.FSLogic.Interfaces.IIdentityManagementDbScope;
using UserDbSignatureService = Morph.Server.FSLogic.Interfaces.IDbSignatureKeyConfiguration;
using UserGroupMapper = Morph.Server.FSLogic.DbAccess.IdentitiesDb.UserGroupMapper;
using Morph.Server.BusinessLogic.Services.SqlBackend;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;
using Morph.FSContracts;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement
{
    public class UserGroupsQueryService : IUserGroupsQueryService
    {
        private readonly UserDbContext _dbContext;
        private readonly UserDbSignatureService _dbSignatureKeyConfiguration;
        /// <summary>
        /// Created once per service instance and shared by every QueryUsersGroupsAsync call, both
        /// for building the command and for reading rows.
        /// </summary>
        private readonly NativeSql.QueryUserGroupsSqlBuilder _userGroupsSqlBuilder
            = new NativeSql.QueryUserGroupsSqlBuilder();

        public UserGroupsQueryService(UserDbContext dbContext,  UserDbSignatureService dbSignatureKeyConfiguration)
        {
            _dbContext = dbContext ?? throw new ArgumentNullException(nameof(dbContext));
            _dbSignatureKeyConfiguration = dbSignatureKeyConfiguration;
        }

        public Task<FSharpOption<UserGroupEntity>> TryFindUserGroupAsync(UserGroupId userGroupId, UserDbScope scope)
        {
            if (userGroupId == null)
            {
                throw new ArgumentNullException(nameof(userGroupId));
            } 
            if (scope == null)
            {
                throw new ArgumentNullException(nameof(scope));
            }
            FSharpOption<UserGroupEntity> entity = scope.UserGroupsRepository.GetById(userGroupId);
            return Task.FromResult(entity);
        }
        
        public Task<FSharpOption<UserGroupEntity>> TryFindUserGroupAsync(UserGroupId userGroupId)
        {
            if (userGroupId == null)
            {
                throw new ArgumentNullException(nameof(userGroupId));
            }
            using UserDbScope scope = _dbContext.CreateScope();
            // The delegated call completes synchronously through Task.FromResult, so the entity is
            // loaded before the scope is disposed.
            return TryFindUserGroupAsync(userGroupId, scope);
        }
        
        public async Task<Dictionary<UserGroupId, UserGroupEntity>> FindManyUserGroups(UserGroupId[] userGroupIds)
        {
            if (userGroupIds == null)
            {
                throw new ArgumentNullException(nameof(userGroupIds));
            }
            using UserDbScope scope = _dbContext.CreateScope();
            // Awaiting here keeps the using scope alive until the lookup finishes; returning the
            // task without awaiting would let the scope be disposed first.
            return await FindManyUserGroups(userGroupIds, scope).ConfigureAwait(false);
        }
        
        public Task<Dictionary<UserGroupId, UserGroupEntity>> FindManyUserGroups(UserGroupId[] userGroupIds, UserDbScope scope)
        {
            if (userGroupIds == null)
            {
                throw new ArgumentNullException(nameof(userGroupIds));
            }
            if (scope == null)
            {
                throw new ArgumentNullException(nameof(scope));
            }
            // Each entity is keyed by its own UserGroupId, so two returned entities sharing one
            // would make ToDictionary throw ArgumentException.
            Dictionary<UserGroupId, UserGroupEntity> lookupDictionary = scope.UserGroupsRepository.GetByIds(userGroupIds)
                .ToDictionary(x=> x.UserGroupId, x => x);
            
            return Task.FromResult(lookupDictionary);
        }
        
        public Task<FSharpOption<UserGroupEntity>> TryFindByObjectIdAsync(FindUserGroupByObjectIdRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            using UserDbScope scope = _dbContext.CreateScope();
            // The lookup uses both the identity-provider id and the object id from the request,
            // passed unchanged.
            var entity = scope.UserGroupsRepository.GetByObjectId(request.IdPId, request.strictObjectId);
            return Task.FromResult(entity);
        }

        public Task<QueryAggregatedUserGroupsResult> QueryUsersGroupsAsync(
            FSharpOption<string> searchTerm, 
            OrderedSkipTakePaging<UserGroupsDashboardOrderBy> paging, 
            System.Threading.CancellationToken cancellationToken)
        {
            
            // Read once per query and reused for every row the reader callback maps.
            byte[] key = _dbSignatureKeyConfiguration.GetUserIdentitiesSignatureKey();
            OrderedSkipTakeResult<UserGroupEntity> queryResult = NativeSqlExecutor.ExecutePaged(
                _dbContext,
                paging,
                command =>
                {
                    // The search term is tokenized inside the command callback, so an absent term
                    // still goes through BuildSearchTokens, and the builder receives whatever
                    // tokens that returns.
                    string[] tokens = LookupStringComposerBase.BuildSearchTokens(searchTerm);
                    return  _userGroupsSqlBuilder.BuildUserGroupsQuery(command, tokens, paging);
                },
                reader =>
                {
                    UserGroupEntityNativeRepresentation native = _userGroupsSqlBuilder.GetNativeEntity(reader);
                    return UserGroupMapper.mapEntityNativeRepresentation(key, native);
                },
                cancellationToken);
            // ExecutePaged has already run the query synchronously; its items are only wrapped in
            // a completed task, and HasMore is carried through unchanged.
            return Task.FromResult(new QueryAggregatedUserGroupsResult(queryResult.Items.ToArray(), queryResult.HasMore));
        }
    }
}
