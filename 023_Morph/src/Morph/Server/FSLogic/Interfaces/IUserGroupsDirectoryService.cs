using System.Threading;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UsersManagementModels;

namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// The directory of user groups, as the users directory is for users: each query is authorized for its initiator
/// (an unauthorized one throws OperationNotAuthorizedException).
/// </summary>
public interface IUserGroupsDirectoryService
{
    /// <summary>
    /// The user groups of one identity provider, a page at a time, by their fully qualified name.
    /// </summary>
    Task<SearchUserGroupsResult> FindManyByIdPId(InitiatorContext initiatorContext, FindManyUserGroupsByIdPIdRequest searchRequest, CancellationToken cancellationToken);

    Task<GroupsMetrics> GetMetrics(InitiatorContext initiatorContext, CancellationToken cancellationToken);
}
