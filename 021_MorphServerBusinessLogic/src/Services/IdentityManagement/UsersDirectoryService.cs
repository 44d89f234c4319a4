/*
 * Serves read-only queries over the user directory: name auto-suggest, advanced search, lookup by
 * id, metrics, a dashboard listing and lookup by identity-provider id. Every public method first
 * authorizes the initiator against a new UsersDirectoryResource and throws the failure as an
 * exception before touching storage. Most methods then open a short-lived database scope, call its
 * UsersRepository, and wrap the found users and has-more flag in a result. The dashboard query
 * instead runs hand-built SQL through NativeSqlExecutor and maps each row with the user-identities
 * signature key.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.Server.BusinessLogic.Services.IdentityManagement.NativeSql;
using Morph.Server.BusinessLogic.Services.SqlBackend;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.DbAccess.IdentitiesDb;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UsersManagementModels;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;
// ReSharper disable NotAccessedField.Local
// ReSharper disable MemberCanBePrivate.Global

namespace Morph.Server.BusinessLogic.Services.IdentityManagement
{
    /// <summary>
    /// Registered as a singleton, so one instance and its fields are shared by all callers;
    /// per-call database state lives only in the scopes each method creates and disposes.
    /// </summary>
    public class UsersDirectoryService : IUsersDirectoryService
    {
        private readonly IAuthorizationService _authorizationService;
        private readonly IIdentityManagementDbContext _dbContext;
        private readonly IDbSignatureKeyConfiguration _dbSignatureKeyConfiguration;

        /// <summary>
        /// Created once with the service and reused by every dashboard query, both to build the
        /// command and to read each row back.
        /// </summary>
        private readonly QueryUserAccountsSqlBuilder _queryUserAccountsSqlBuilder = new QueryUserAccountsSqlBuilder();

        public UsersDirectoryService(
            IAuthorizationService authorizationService, 
            IIdentityManagementDbContext dbContext, 
            IDbSignatureKeyConfiguration dbSignatureKeyConfiguration)
        {
            _authorizationService = authorizationService;
            _dbContext = dbContext;
            _dbSignatureKeyConfiguration = dbSignatureKeyConfiguration;
        }
        /// <summary>
        /// A denied request ends in the exception from AsException, never in an empty result; after
        /// the await, the repository call runs synchronously inside the scope.
        /// </summary>
        public async Task<SearchUsersResult> AutoSuggestUsers(InitiatorContext initiatorContext, AutoSuggestUsersRequest autoSuggestUsersRequest,
            CancellationToken cancellationToken)
        {
            var resource = new UsersDirectoryResource();
            var authResult = await _authorizationService.AuthorizeAsync(initiatorContext, resource, UsersDirectoryOperations.AutoSuggest, cancellationToken);
            if (!authResult.Succeeded)
            {
                throw authResult.AsException();
            }

            using (var dbScope = _dbContext.CreateScope())
            {
                // Offset and limit pass straight to the repository, and its hasMore flag is
                // returned unchanged.
                var (foundUsers, hasMore) = dbScope.UsersRepository.AutoSuggest(autoSuggestUsersRequest.userName, autoSuggestUsersRequest.offset, autoSuggestUsersRequest.limit);
                return new SearchUsersResult(foundUsers, hasMore);
            }
        }

        /// <summary>
        /// Takes a query object rather than a bare name, and fixes the order to user name
        /// ascending, so pages fetched with successive offsets follow one ordering.
        /// </summary>
        public async Task<SearchUsersResult> SearchUsers(InitiatorContext initiatorContext, AdvancedSearchUsersRequest advancedSearchUsersRequest,
            CancellationToken cancellationToken)
        {
            var resource = new UsersDirectoryResource();
            var authResult = await _authorizationService.AuthorizeAsync(initiatorContext, resource, UsersDirectoryOperations.AutoSuggest, cancellationToken);
            if (!authResult.Succeeded)
            {
                throw authResult.AsException();
            }

            var pagingParams = new OrderedSkipTakePaging<UsersLookupListOrderBy>(
                UsersLookupListOrderBy.UserName,
                SortOrder.Ascending,
                advancedSearchUsersRequest.offset,
                advancedSearchUsersRequest.limit);

            using (var dbScope = _dbContext.CreateScope())
            {
                var (foundUsers, hasMore) = dbScope.UsersRepository.Lookup(advancedSearchUsersRequest.query, pagingParams);
                return new SearchUsersResult(foundUsers, hasMore);
            }
        }
        
        /// <summary>
        /// Returns the option from GetById without unwrapping it, so the caller decides how to
        /// treat an absent user.
        /// </summary>
        public async Task<FSharpOption<UserAccountEntity>> LookupUser(InitiatorContext initiatorContext, LookupUsersRequest lookupUsersRequest,
            CancellationToken cancellationToken)
        {
            var resource = new UsersDirectoryResource();
            var authResult = await _authorizationService.AuthorizeAsync(initiatorContext, resource, UsersDirectoryOperations.AutoSuggest, cancellationToken);
            if (!authResult.Succeeded)
            {
                throw authResult.AsException();
            }

            using (var dbScope = _dbContext.CreateScope())
            {
                return dbScope.UsersRepository.GetById(lookupUsersRequest.id);
            }
        }

        /// <summary>
        /// Authorizes the RetrieveMetrics operation rather than AutoSuggest.
        /// </summary>
        public async Task<UsersMetrics> GetMetrics(InitiatorContext initiatorContext, CancellationToken cancellationToken)
        {
            var resource = new UsersDirectoryResource();
            var authResult = await _authorizationService.AuthorizeAsync(initiatorContext, resource, UsersDirectoryOperations.RetrieveMetrics, cancellationToken);
            if (!authResult.Succeeded)
            {
                throw authResult.AsException();
            }

            using (var dbScope = _dbContext.CreateScope())
            {
                return dbScope.UsersRepository.GetMetrics();
            }
        }

        /// <summary>
        /// The search term is optional, and paging carries the caller's own order column and
        /// direction, unlike the other list methods whose order is fixed.
        /// </summary>
        public async Task<QueryUsersDashboardResult> QueryUsersDashboardAsync(InitiatorContext initiatorContext, FSharpOption<string> searchTerm,
            OrderedSkipTakePaging<UsersDashboardListOrderBy> paging, CancellationToken cancellationToken)
        {
            var resource = new UsersDirectoryResource();

            var authResult = await _authorizationService.AuthorizeAsync(initiatorContext, resource, UsersDirectoryOperations.AutoSuggest, cancellationToken);
            if (!authResult.Succeeded)
            {
                throw authResult.AsException();
            }

            // Read once per call and captured by the row mapper, so every row of the page is
            // mapped with the same key.
            var key = _dbSignatureKeyConfiguration.GetUserIdentitiesSignatureKey();
            // ExecutePaged takes two callbacks: the first fills the command with SQL for the
            // search tokens and paging, the second turns the current reader row into a
            // UserAccountEntity; it is not awaited, so the query runs on the calling thread.
            var sqlSearchResult = NativeSqlExecutor.ExecutePaged(_dbContext, paging, 
                (command) =>
                {
                    // Tokens are built inside the callback, only when the executor asks for the
                    // command.
                    var searchTokens = LookupStringComposerBase.BuildSearchTokens(searchTerm);
                    return _queryUserAccountsSqlBuilder.BuildUsersAccountsQuery(command, searchTokens, paging );
                },
                (IDataReader reader) =>
                {
                    var userAccountEntityNativeRepresentation = this._queryUserAccountsSqlBuilder.GetNativeEntity(reader);
                    var userAccountEntity =
                        UserAccountEntityMapper.mapEntityNativeRepresentation(key, userAccountEntityNativeRepresentation);
                    return userAccountEntity;
                }, cancellationToken);
            
            // ToArray materialises the mapped items into the array the result holds.
            return new QueryUsersDashboardResult(sqlSearchResult.Items.ToArray(), sqlSearchResult.HasMore);
        }

        /// <summary>
        /// Same fixed user-name ordering as SearchUsers; the cancellation token has a default, so
        /// callers may omit it.
        /// </summary>
        public async Task<SearchUsersResult> FindManyByIdPId(InitiatorContext initiatorContext, FindManyUsersByIdPIdRequest searchRequest, CancellationToken cancellationToken = default)
        {
            var resource = new UsersDirectoryResource();
            var authResult = await _authorizationService.AuthorizeAsync(initiatorContext, resource, UsersDirectoryOperations.FindByIdPId, cancellationToken);
            if (!authResult.Succeeded)
            {
                throw authResult.AsException();
            }

            var pagingParams = new OrderedSkipTakePaging<UsersLookupListOrderBy>(
                UsersLookupListOrderBy.UserName,
                SortOrder.Ascending,
                searchRequest.offset,
                searchRequest.limit);

            using (var dbScope = _dbContext.CreateScope())
            {
                var (foundUsers, hasMore) = dbScope.UsersRepository.GetManyByIdPId(searchRequest.idPId, pagingParams);
                return new SearchUsersResult(foundUsers, hasMore);
            }
        }
    }
}
