namespace Morph.DataDrivers.PowerBi;

using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CSContracts.DataConnectors;
using CSContracts.Util;
using Model;

/// <summary>
/// The Power BI assets (dashboards, reports and the columns a report reads) the desktop's pickers list,
/// through the connector's own sign-in and the Power BI REST API (PowerBiUIHelper's requests).
/// </summary>
public sealed class PowerBiAssetDriver
{
    private readonly PowerBiUIHelper uiHelper;

    public PowerBiAssetDriver(PowerBiDataConnector dataConnector)
    {
        PowerBiDataConnector = dataConnector ?? throw new ArgumentNullException(nameof(dataConnector));
        uiHelper = new PowerBiUIHelper(dataConnector);
    }

    public PowerBiDataConnector PowerBiDataConnector { get; }

    /// <summary>
    ///     Fetches the lists of reports for the given workspace and returns their metadata: name and id
    /// </summary>
    public Task<PowerBiAssetReportMetadata[]> GetReportsAsync(WorkspaceId workspaceId, CancellationToken cancellationToken)
    {
        return uiHelper.RunAsync(async (client, authenticator) =>
        {
            var resolvedWorkspaceId = await PowerBiUIHelper.ResolveWorkspaceAsync(client, authenticator, workspaceId, cancellationToken);
            var result = await PowerBiUIHelper.GetResultOrFailAsync(client, authenticator,
                c => c.ReportClient.GetReportsListAsync(resolvedWorkspaceId.WorkspaceGuid, cancellationToken), cancellationToken);
            return Array.ConvertAll(result?.Value ?? [], a => new PowerBiAssetReportMetadata(a));
        }, cancellationToken);
    }

    /// <summary>
    ///     The dashboards of the given workspace: each pair is the id first, then the display name.
    /// </summary>
    public Task<(string, string)[]> GetDashboardsAsync(WorkspaceId workspaceId, CancellationToken cancellationToken)
    {
        return uiHelper.RunAsync(async (client, authenticator) =>
        {
            var resolvedWorkspaceId = await PowerBiUIHelper.ResolveWorkspaceAsync(client, authenticator, workspaceId, cancellationToken);
            var result = await PowerBiUIHelper.GetResultOrFailAsync(client, authenticator,
                c => c.DashboardClient.GetDashboardsListAsync(resolvedWorkspaceId.WorkspaceGuid, cancellationToken), cancellationToken);
            return Array.ConvertAll(result?.Value ?? [], a => (a.Id, a.DisplayName));
        }, cancellationToken);
    }

    /// <summary>
    ///     The visible columns of the semantic model a report reads, across all its tables.
    /// </summary>
    public async Task<PowerBiAssetColumnMetadata[]> GetReportColumns(WorkspaceId workspaceId, string reportName, CancellationToken cancellationToken)
    {
        if (workspaceId == default) throw new ArgumentNullException("workspaceId");
        StringUtil.EnsureNonEmptyStringArgument(reportName, "reportName");

        var descriptor = await uiHelper.GetSemanticModelDescriptorForReportAsync(workspaceId, reportName, cancellationToken);
        return descriptor.Tables
            .SelectMany(table => table.Columns
                .Where(column => !column.IsHidden)
                .Select(column => new PowerBiAssetColumnMetadata(table, column)))
            .ToArray();
    }
}
