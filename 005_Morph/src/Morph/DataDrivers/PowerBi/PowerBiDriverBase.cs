/*
 * Gives Power BI drivers a shared way to find workspaces, datasets, dataflows, reports and
 * dashboards by name or id, using a PowerBiClient that each caller passes in. Every API call in
 * this class goes through GetResultOrFail, which retries once with a fresh access token when the
 * call fails with PowerBiTokenExpiredException. A lookup by name fetches the whole list, paging in
 * MaxCountToTake chunks for groups and dataflows, and matches names case-insensitively. The OrNull
 * variants return null on no match and throw on several matches, and the OrFail variants turn that
 * null into an exception. A workspace name must first become a ResolvedWorkspaceId, and
 * EnsureScope guards the group and dataflow listings.
 */
namespace Morph.DataDrivers.PowerBi;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Client;
using Client.Dto;
using CSContracts.DataConnectors;
using CSContracts.Util;
using FSContracts;
using Microsoft.FSharp.Core;
using Model;
using RestApi;

/// <summary>
/// Holds the connector and authenticator for the lifetime of a driver; the authenticator is owned
/// by this instance and disposed with it.
/// </summary>
public abstract class PowerBiDriverBase : IDisposable
{
    /// <summary>
    /// Page size for the paged group and dataflow listings. Example with 32 groups: pages return
    /// 15, 15 and 2 items while skip goes 0, 15, 30, and the short third page ends the loop. With
    /// exactly 30 groups, an empty fourth page ends it instead.
    /// </summary>
    private const int MaxCountToTake = 15;

    private readonly PowerBiDataConnector _powerBiDataConnector;
    /// <summary>
    /// Used by GetResultOrFail to get a new token after expiry, and disposed by Dispose(true).
    /// </summary>
    protected readonly Common.Azure.IAzureAuthenticator AzureAuthenticator;

    /// <summary>
    /// Makes Dispose idempotent so the authenticator is disposed at most once.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// Delegates to the protected constructor with an authenticator built from the same connector.
    /// </summary>
    public PowerBiDriverBase(PowerBiDataConnector powerBiDataConnector) :
        this(powerBiDataConnector, PowerBiAuthenticator.BuildFrom(powerBiDataConnector))
    {
    }

    /// <summary>
    /// Lets subclasses inject their own authenticator; both arguments must be non-null.
    /// </summary>
    protected PowerBiDriverBase(PowerBiDataConnector powerBiDataConnector, Common.Azure.IAzureAuthenticator azureAuthenticator)
    {
        if (powerBiDataConnector == null)
            throw new ArgumentNullException(nameof(powerBiDataConnector));

        AzureAuthenticator = azureAuthenticator ?? throw new ArgumentNullException(nameof(azureAuthenticator));

        _powerBiDataConnector = powerBiDataConnector;
    }

    public PowerBiDataConnector PowerBiDataConnector => _powerBiDataConnector;

    /// <summary>
    /// MyWorkspace resolves at once to an empty GUID option without any API call. A named workspace
    /// costs a full paged group listing, so it needs the CreateWorkspaces scope unless the
    /// connector uses end-user credentials. Any other WorkspaceId case is rejected with
    /// NotSupportedException.
    /// </summary>
    protected async Task<ResolvedWorkspaceId> ResolveWorkspaceOrFailAsync(PowerBiClient powerBiClient,
        WorkspaceId workspaceId, CancellationToken cancellationToken)
    {
        if (powerBiClient == null)
            throw new ArgumentNullException(nameof(powerBiClient));

        if (workspaceId == null)
            throw new ArgumentNullException(nameof(workspaceId));

        switch (workspaceId)
        {
            case WorkspaceId.MyWorkspace: return new ResolvedWorkspaceId(workspaceId, FSharpOption<Guid>.None);
            case WorkspaceId.NamedWorkspace namedWorkspace:
                {
                    var groups = await _GetGroupsListAsync(powerBiClient, cancellationToken);

                    // Matches with OrdinalIgnoreCase and takes the first hit, so two groups whose
                    // names differ only in case resolve to whichever comes first rather than
                    // failing as dataset lookups do.
                    var result = groups.FirstOrDefault(x =>
                        string.Equals(x.Name, namedWorkspace.Name, StringComparison.OrdinalIgnoreCase));
                    // No matching group means the name cannot be resolved, so this throws an
                    // exception naming the workspace.
                    if (result == null)
                        throw workspaceId switch
                        {
                            WorkspaceId.MyWorkspace => new Exception(
                                $"Workspace {namedWorkspace.Name} can't be resolved. May be it does not exist?"),
                            WorkspaceId.NamedWorkspace ws => new Exception(
                                $"Workspace {ws.Name} can't be resolved. May be it does not exist?"),
                            _ => new Exception($"Workspace {workspaceId} can't be resolved. May be it does not exist?"),
                        };

                    return new ResolvedWorkspaceId(workspaceId, result.Id);
                }
            default: throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Takes the raw workspace GUID option rather than a ResolvedWorkspaceId, so callers may pass
    /// None directly. API failures surface as the error thrown by GetResultOrFail, not as null.
    /// </summary>
    protected async Task<DatasetMetadataDto> GetDatasetByIdOrFailAsync(PowerBiClient powerBiClient,
        FSharpOption<Guid> workspaceId, string datasetId, CancellationToken cancellationToken)
    {
        if (powerBiClient == null)
            throw new ArgumentNullException(nameof(powerBiClient));

        if (string.IsNullOrEmpty(datasetId))
            throw new ArgumentException("Unspecified datasetName", nameof(datasetId));

        var result = await GetResultOrFail(
            powerBiClient,
            p => p.DatasetClient.GetDatasetAsync(workspaceId, datasetId, cancellationToken),
            cancellationToken);

        return result;
    }

    /// <summary>
    /// Wraps GetDatasetByNameOrNullAsync and replaces a null result with an exception that names
    /// both the dataset and the original workspace identifier.
    /// </summary>
    protected async Task<DatasetMetadataDto> _GetDatasetByNameOrFailAsync(PowerBiClient powerBiClient,
        ResolvedWorkspaceId resolvedWorkspaceId, string datasetName, CancellationToken cancellationToken)
    {
        if (resolvedWorkspaceId == null)
            throw new ArgumentNullException(nameof(resolvedWorkspaceId));

        var result =
            await GetDatasetByNameOrNullAsync(powerBiClient, resolvedWorkspaceId.WorkspaceGuid, datasetName,
                cancellationToken) ??
            throw new
                Exception($"Dataset '{datasetName}' not found in workspace '{resolvedWorkspaceId.WorkspaceId}'.");

        return result;
    }

    /// <summary>
    /// Wraps _GetDataflowByNameOrNullAsync the same way, so it also inherits its scope check and
    /// its need for a resolved workspace GUID.
    /// </summary>
    protected async Task<DataflowListItemDto> _GetDataflowByNameOrFailAsync(PowerBiClient powerBiClient,
        ResolvedWorkspaceId resolvedWorkspaceId, string dataflowName, CancellationToken cancellationToken)
    {
        if (resolvedWorkspaceId == null)
            throw new ArgumentNullException(nameof(resolvedWorkspaceId));

        var result =
            await _GetDataflowByNameOrNullAsync(powerBiClient, resolvedWorkspaceId, dataflowName, cancellationToken) ??
            throw new
                Exception($"Dataflow '{dataflowName}' not found in workspace '{resolvedWorkspaceId.WorkspaceId}'.");

        return result;
    }

    /// <summary>
    /// PowerBO doesn't support direct filtering by name in query string parameters yet, so we fetch all the datasets
    /// and find matching name manually
    /// </summary>
    protected async Task<DatasetMetadataDto> GetDatasetByNameOrNullAsync(PowerBiClient powerBiClient,
        FSharpOption<Guid> workspaceId, string datasetName, CancellationToken cancellationToken)
    {
        // Makes a single list call with no paging and returns whatever the API puts in Value.
        if (string.IsNullOrEmpty(datasetName))
            throw new ArgumentException("Unspecified datasetName", nameof(datasetName));

        var datasetResponse = await GetResultOrFail(
            powerBiClient,
            p => p.DatasetClient.GetDatasetsListAsync(workspaceId, cancellationToken),
            cancellationToken);

        // A null Value or no match gives null; exactly one match is returned; several matches
        // throw. For example, datasets "Sales" and "SALES" both match "sales" under
        // InvariantCultureIgnoreCase and cause an exception.
        return datasetResponse.Value?
            .Where(x => string.Equals(x.Name, datasetName, StringComparison.InvariantCultureIgnoreCase))
            .ToArray() switch
        {
            null or { Length: 0 } => null,
            { Length: 1 } s => s[0],
            var _ => throw new Exception($"Multiple entities with name {datasetName} in workspace {workspaceId}")
        };
    }

    /// <summary>
    /// PowerBO doesn't support direct filtering by name in query string parameters yet, so we fetch all the dataflows
    /// and find matching name manually
    /// </summary>
    protected async Task<DataflowListItemDto> _GetDataflowByNameOrNullAsync(PowerBiClient powerBiClient,
        ResolvedWorkspaceId resolvedWorkspace, string dataflowName, CancellationToken cancellationToken)
    {
        // Unlike datasets, dataflows are listed through the paged helper, which needs the
        // ReadOrWriteConnection scope and a workspace that has a GUID.
        if (string.IsNullOrEmpty(dataflowName))
            throw new ArgumentException("Unspecified dataflowName", nameof(dataflowName));

        var dataflows = await _GetDataflowsListAllAsync(powerBiClient, resolvedWorkspace, cancellationToken);

        // Applies the same zero, one or many rule to the de-duplicated dataflow list; the error
        // message names only the dataflow.
        return dataflows.Where(x => string.Equals(x.Name, dataflowName, StringComparison.InvariantCultureIgnoreCase))
            .ToArray() switch
        {
            null or { Length: 0 } => null,
            { Length: 1 } s => s[0],
            var _ => throw new Exception($"Multiple entities with name {dataflowName}")
        };
    }

    /// <summary>
    /// PowerBO doesn't support direct filtering by name in query string parameters yet, so we fetch all the reports
    /// and find matching name manually
    /// </summary>
    protected async Task<ReportMetadataDto> GetReportByNameOrFailAsync(PowerBiClient powerBiClient,
        ResolvedWorkspaceId resolvedWorkspaceId, string reportName, CancellationToken cancellationToken)
    {
        // Turns a missing report into an exception naming the report and the workspace.
        if (resolvedWorkspaceId == null)
            throw new ArgumentNullException(nameof(resolvedWorkspaceId));

        var result =
            await GetReportByNameOrNullAsync(powerBiClient, resolvedWorkspaceId, reportName, cancellationToken) ??
            throw new
                Exception($"Report '{reportName}' not found in workspace '{resolvedWorkspaceId.WorkspaceId}'.");

        return result;
    }

    /// <summary>
    /// Makes one unpaged report list call for the resolved workspace GUID option. No scope check is
    /// made here.
    /// </summary>
    protected async Task<ReportMetadataDto> GetReportByNameOrNullAsync(PowerBiClient powerBiClient,
        ResolvedWorkspaceId resolvedWorkspace, string reportName, CancellationToken cancellationToken)
    {
        StringUtil.EnsureNonEmptyStringArgument(reportName, nameof(reportName));

        var reportsResponse = await GetResultOrFail(
            powerBiClient,
            p => p.ReportClient.GetReportsListAsync(resolvedWorkspace.WorkspaceGuid, cancellationToken),
            cancellationToken);

        // PowerBI API does not provide filtering by Report name.
        return reportsResponse.Value?
            .Where(x => string.Equals(x.Name, reportName, StringComparison.InvariantCultureIgnoreCase)).ToArray()
            switch
            {
                // No match gives null so the OrFail wrapper can decide; duplicate names throw
                // rather than picking one.
                null or { Length: 0 } => null,
                { Length: 1 } s => s[0],
                var _ => throw new Exception($"Multiple entities with name {reportName}")
            };
    }

    /// <summary>
    /// Turns a missing dashboard into an exception naming the dashboard and the workspace.
    /// </summary>
    protected async Task<DashboardMetadataDto> GetDashboardByNameOrFailAsync(PowerBiClient powerBiClient,
        ResolvedWorkspaceId resolvedWorkspaceId, string dashboardName, CancellationToken cancellationToken)
    {
        if (resolvedWorkspaceId == null)
            throw new ArgumentNullException(nameof(resolvedWorkspaceId));

        var result =
            await GetDashboardByNameOrNullAsync(powerBiClient, resolvedWorkspaceId, dashboardName, cancellationToken) ??
            throw new
                Exception($"Dashboard '{dashboardName}' not found in workspace '{resolvedWorkspaceId.WorkspaceId}'.");

        return result;
    }

    /// <summary>
    /// Dashboards are matched on DisplayName, not Name, and follow the same null, single or
    /// duplicate rule as reports.
    /// </summary>
    protected async Task<DashboardMetadataDto> GetDashboardByNameOrNullAsync(PowerBiClient powerBiClient,
        ResolvedWorkspaceId resolvedWorkspace, string dashboardName, CancellationToken cancellationToken)
    {
        StringUtil.EnsureNonEmptyStringArgument(dashboardName, nameof(dashboardName));

        var dashboardsResponse = await GetResultOrFail(
            powerBiClient,
            p => p.DashboardClient.GetDashboardsListAsync(resolvedWorkspace.WorkspaceGuid, cancellationToken),
            cancellationToken);

        // PowerBI API does not provide filtering by Dashboard name.
        var dashboards = dashboardsResponse.Value?
            .Where(x => string.Equals(x.DisplayName, dashboardName, StringComparison.InvariantCultureIgnoreCase))
            .ToArray();

        return dashboards switch
        {
            null or { Length: 0 } => null,
            { Length: 1 } s => s[0],
            _ => throw new Exception($"Multiple entities with name {dashboardName}")
        };
    }

    /// <summary>
    /// Throws when the connector lacks the given scope. The UseEndUserCredentialsOrFail scope
    /// bypasses every check, because the return comes before any other test.
    /// </summary>
    protected void EnsureScope(string fullScopeName)
    {
        if (PowerBiDataConnector.Scopes.Contains(Scopes.UseEndUserCredentialsOrFail)) return;

        // Each known scope has a message naming the missing permission; any other scope string
        // falls to the default branch and is named verbatim.
        if (!PowerBiDataConnector.Scopes.Contains(fullScopeName))
            switch (fullScopeName)
            {
                case Scopes.CreateWorkspaces:
                    throw new Exception(
                        $"{PowerBiDataConnector.Name} connector doesn't include 'Create Workspaces' permission required for performing this operation. Please check access permissions of the current user in PowerBI Service or get new access token with the required permissions applied.");
                case Scopes.ReadAll:
                    throw new Exception(
                        $"{PowerBiDataConnector.Name} connector doesn't include 'Read All' permissions required for performing this operation. Please check access permissions of the current user in PowerBI Service or get new access token with the required permissions applied.");
                case Scopes.ReadOrWriteConnection:
                    throw new Exception(
                        $"{PowerBiDataConnector.Name} connector doesn't include 'Read' or 'Write Connection' permissions required for performing this operation. Please check access permissions of the current user in PowerBI Service or get new access token with the required permissions applied.");
                case Scopes.ReadOrWrite:
                    throw new Exception(
                        $"{PowerBiDataConnector.Name} connector doesn't include 'Read' or 'Write' permissions required for performing this operation. Please check access permissions of the current user in PowerBI Service or get new access token with the required permissions applied.");
                case Scopes.ReadOrWriteOrUpdateAll:
                    throw new Exception(
                        $"{PowerBiDataConnector.Name} connector doesn't include 'Read' or 'Write' or 'Update All' permissions required for performing this operation. Please check access permissions of the current user in PowerBI Service or get new access token with the required permissions applied.");
                // Unrecognised scope names still fail, with NotSupportedException instead of
                // Exception.
                default:
                    throw new NotSupportedException(
                        $"Scope '{fullScopeName}' is required for performing this operation, but it's missing. Please check access permissions of the current user in PowerBI Service or get new access token with the required permissions applied.");
            }
    }

    /// <summary>
    /// Lists every workspace group page by page until a short page arrives, checking cancellation
    /// before, between and after pages.
    /// </summary>
    protected async Task<List<GroupListItemDto>> _GetGroupsListAsync(PowerBiClient powerBiClient,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Reading the group list is gated on CreateWorkspaces, so ResolveWorkspaceOrFailAsync for
        // a named workspace needs that scope too.
        EnsureScope(Scopes.CreateWorkspaces);

        // grouping by Id to protect us from potential query/paging errors
        var groups = new Dictionary<Guid, GroupListItemDto>();

        var skip = 0;
        do
        {
            var listResponse = await GetResultOrFail(
                powerBiClient,
                p => p.GroupClient.GetGroupsListAsync(MaxCountToTake, skip, cancellationToken),
                cancellationToken);

            // A null response or null Value counts as an empty page, which then ends the loop
            // below.
            var workspaces = listResponse?.Value ?? [];

            if (workspaces.Length != 0)
                foreach (var w in workspaces)
                    groups[w.Id] = w;

            // A page shorter than MaxCountToTake is taken as the last one; a full page always
            // triggers another request.
            if (workspaces.Length < MaxCountToTake) break;

            // Skip advances by the count actually received, so the offset stays correct even if
            // the last page was short.
            skip += workspaces.Length;

            cancellationToken.ThrowIfCancellationRequested();
        } while (true);

        cancellationToken.ThrowIfCancellationRequested();

        return groups.Values.ToList();
    }

    /// <summary>
    /// Pages through all dataflows of one workspace in the same way as the group listing, keyed by
    /// dataflow Id.
    /// </summary>
    protected async Task<List<DataflowListItemDto>> _GetDataflowsListAllAsync(PowerBiClient powerBiClient,
        ResolvedWorkspaceId resolvedWorkspace, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        EnsureScope(Scopes.ReadOrWriteConnection);

        // Dataflows can only be listed for a workspace with a GUID, so MyWorkspace (None) fails
        // here with a logical error.
        var wsid = OptionExt.Match(
            resolvedWorkspace.WorkspaceGuid,
            t => t,
            () => throw new Exception($"Logical error: unresolved workspace name"));

        var items = new Dictionary<Guid, DataflowListItemDto>();

        var skip = 0;
        do
        {
            var listResponse = await GetResultOrFail(
                powerBiClient,
                p => p.DataflowClient.GetDataflowsListAsync(wsid, MaxCountToTake, skip, cancellationToken),
                cancellationToken);

            var fetchedDataflows = listResponse?.Value ?? [];

            if (fetchedDataflows.Length != 0)
                foreach (var d in fetchedDataflows)
                    items[d.Id] = d;

            if (fetchedDataflows.Length < MaxCountToTake) break;

            skip += fetchedDataflows.Length;

            cancellationToken.ThrowIfCancellationRequested();
        } while (true);

        cancellationToken.ThrowIfCancellationRequested();

        return items.Values.ToList();
    }

    /// <summary>
    /// Invokes p; on success returns Data. An expired token triggers one refresh: a new token is
    /// set on the shared client, so later calls on it also use the new token, and p is invoked a
    /// second time. Any failure of that retry is thrown as-is, even another expiry, and all other
    /// errors are thrown without a retry. Because p may run twice, it must be safe to repeat.
    /// </summary>
    protected async Task<T> GetResultOrFail<T>(
        PowerBiClient client,
        Func<PowerBiClient, Task<ApiResult<T>>> p,
        CancellationToken cancellationToken)
    {
        var result = await p(client);
        if (result.IsSucceed)
            return result.Data;

        if (result.Error is PowerBiTokenExpiredException)
        {
            var accessToken = await AzureAuthenticator.GetAccessTokenAsync(cancellationToken);
            client.SetAccessToken(accessToken);

            result = await p(client);

            if (result.IsSucceed)
                return result.Data;

            throw result.Error;
        }

        throw result.Error;
    }

    /// <summary>
    /// Standard dispose pattern: the authenticator is released only when disposing is true, and
    /// _disposed is set either way.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
                AzureAuthenticator.Dispose();

            _disposed = true;
        }
    }

    /// <summary>
    /// Subclasses that override Dispose(bool) reach the authenticator disposal only through the
    /// base call.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
    }
}
