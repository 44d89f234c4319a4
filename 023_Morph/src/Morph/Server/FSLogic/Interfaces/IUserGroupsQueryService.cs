using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UsersManagementModels;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;

namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Declares async user group queries: find by id, optionally inside a given identity-management
/// database scope; find by object id; and a cancellable dashboard query that is searchable, ordered
/// and paged.
/// </summary>
public interface IUserGroupsQueryService
{
    Task<FSharpOption<UserGroupEntity>> TryFindUserGroupAsync(Models.UserGroupId userGroupId);

    /// <summary>
    /// This overload takes the database scope directly, where the roles query service takes it as
    /// an F# option.
    /// </summary>
    Task<FSharpOption<UserGroupEntity>> TryFindUserGroupAsync(Models.UserGroupId userGroupId, IIdentityManagementDbScope scope);

    Task<FSharpOption<UserGroupEntity>> TryFindByObjectIdAsync(FindUserGroupByObjectIdRequest request);

    Task<QueryAggregatedUserGroupsResult> QueryUsersGroupsAsync(FSharpOption<string> searchTerm, OrderedSkipTakePaging<UserGroupsDashboardOrderBy> paging, CancellationToken cancellationToken);
}
