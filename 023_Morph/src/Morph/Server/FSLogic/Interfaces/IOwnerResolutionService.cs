/*
 * Declares the contracts used by owner resolution. IOwnerResolutionService decides an owner
 * outcome, and IUsersDirectoryService reads user accounts for lookup, search, suggestion,
 * dashboards and metrics.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UsersManagementModels;

namespace Morph.Server.FSLogic.Interfaces;

public interface IOwnerResolutionService
{
    /// <summary>
    /// current is an F# option, so a missing owner reaches implementations as null.
    /// </summary>
    Task<OwnerResolution> ResolveAsync(
        InitiatorContext initiatorContext,
        FSharpOption<OwnerRef> current,
        UserId requested,
        CancellationToken cancellationToken);
}

/// <summary>
/// Every method takes the initiator context first and a cancellation token last.
/// </summary>
public interface IUsersDirectoryService
{
    Task<SearchUsersResult> AutoSuggestUsers(
        InitiatorContext initiatorContext,
        AutoSuggestUsersRequest autoSuggestUsersRequest,
        CancellationToken cancellationToken);

    /// <summary>
    /// OwnerResolutionService treats a null or None result as no matching account.
    /// </summary>
    Task<FSharpOption<UserAccountEntity>> LookupUser(
        InitiatorContext initiatorContext,
        LookupUsersRequest lookupUserRequest,
        CancellationToken cancellationToken);

    Task<SearchUsersResult> SearchUsers(
        InitiatorContext initiatorContext,
        AdvancedSearchUsersRequest searchUsersRequest,
        CancellationToken cancellationToken);

    Task<QueryUsersDashboardResult> QueryUsersDashboardAsync(
        InitiatorContext initiatorContext,
        FSharpOption<string> searchTerm,
        OrderedSkipTakePaging<Models.UsersRepositoryDbRequests.UsersDashboardListOrderBy> paging,
        CancellationToken cancellationToken);

    Task<SearchUsersResult> FindManyByIdPId(
        InitiatorContext initiatorContext,
        FindManyUsersByIdPIdRequest searchRequest,
        CancellationToken cancellationToken);

    Task<UsersMetrics> GetMetrics(
        InitiatorContext initiatorContext,
        CancellationToken cancellationToken);
}
