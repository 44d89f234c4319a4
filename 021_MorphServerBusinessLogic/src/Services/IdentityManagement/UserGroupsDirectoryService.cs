/*
 * Serves a paged query and an aggregate metrics query over the user-group directory, each guarded
 * by the authorization service. Both methods follow the same order. They authorize the initiator
 * against a UserGroupsDirectoryResource with an operation specific to the call, throw the failure
 * as an exception, and only then open a database scope that lives until the method returns.
 * Nothing is committed, and reads run synchronously inside the scope, so the returned values are
 * complete before disposal.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models.UsersManagementModels;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Exceptions;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;
using AuthorizationService = Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces.IAuthorizationService;
using IUserGroupsDirectoryService = Morph.Server.FSLogic.Interfaces.IUserGroupsDirectoryService;
using UserDbContext = Morph.Server.FSLogic.Interfaces.IIdentityManagementDbContext;
using UserDbScope = Morph.Server.FSLogic.Interfaces.IIdentityManagementDbScope;
using Morph.FSContracts;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement
{
    public class UserGroupsDirectoryService : IUserGroupsDirectoryService
    {
        private readonly UserDbContext _dbContext;
        private readonly AuthorizationService _authorizationService;

        public UserGroupsDirectoryService(UserDbContext dbContext, AuthorizationService authorizationService)
        {
            _dbContext = dbContext;
            _authorizationService = authorizationService;
        }

        public async Task<SearchUserGroupsResult> FindManyByIdPId(InitiatorContext initiatorContext, FindManyUserGroupsByIdPIdRequest searchRequest, System.Threading.CancellationToken cancellationToken)
        {
            // Authorization comes first, so a denied caller never opens a scope or reaches the
            // repository.
            AuthorizationResult authRes = await _authorizationService.AuthorizeAsync(
                initiatorContext,
                new UserGroupsDirectoryResource(),
                UserGroupsDirectoryOperations.FindByIdPId,
                cancellationToken);
            if (!authRes.Succeeded)
            {
                throw authRes.AsException();
            }
            using UserDbScope scope = _dbContext.CreateScope();
            (UserGroupEntity[] entries, bool hasMore) = scope.UserGroupsRepository.GetManyByIdPId(
                searchRequest.idPId, 
                new OrderedSkipTakePaging<UserGroupsDashboardOrderBy>(UserGroupsDashboardOrderBy.GroupName, SortOrder.Ascending, searchRequest.offset, searchRequest.limit));
            // Groups come sorted by group name ascending and windowed by the request's offset and
            // limit. The repository's hasMore flag is passed on so the caller can tell whether
            // another page follows.
            return new SearchUserGroupsResult(entries, hasMore);
        }

        public async Task<GroupsMetrics> GetMetrics(InitiatorContext initiatorContext, System.Threading.CancellationToken cancellationToken)
        {
            AuthorizationResult authRes = await _authorizationService.AuthorizeAsync(
                initiatorContext,
                new UserGroupsDirectoryResource(),
                UserGroupsDirectoryOperations.RetrieveMetrics,
                cancellationToken);
            if (!authRes.Succeeded)
            {
                throw authRes.AsException();
            }
            using UserDbScope scope = _dbContext.CreateScope();
            // Metrics are read synchronously, so they are fully computed before the scope is
            // disposed on return.
            return scope.UserGroupsRepository.GetMetrics();
        }
    }
}
