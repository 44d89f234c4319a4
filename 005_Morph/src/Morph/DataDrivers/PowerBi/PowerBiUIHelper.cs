namespace Morph.DataDrivers.PowerBi;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Client;
using Client.Dto;
using CSContracts.DataConnectors;
using CSContracts.Util;
using Microsoft.FSharp.Core;
using Model;
using RestApi;

/// <summary>
/// The lists the Power BI pickers of the desktop show (workspaces, datasets and their tables, dataflows,
/// report pages), read through the connector's own sign-in and the Power BI REST API. Each call signs in
/// anew from the connector (a refreshed token is written back into it) and names are matched ignoring case.
/// </summary>
public sealed class PowerBiUIHelper
{
    /// <summary>Page size of the paged workspace and dataflow listings; a shorter page is the last one.</summary>
    private const int PageSize = 15;

    private readonly PowerBiDataConnector dataConnector;

    public PowerBiUIHelper(PowerBiDataConnector dataConnector)
    {
        this.dataConnector = dataConnector ?? throw new ArgumentNullException(nameof(dataConnector));
    }

    /// <summary>All workspaces the connector's account can see (its own "My workspace" is not one of them).</summary>
    public Task<PowerBiWorkspaceMetadata[]> GetWorkspacesListAsync(CancellationToken cancellationToken)
    {
        return RunAsync(async (client, authenticator) =>
        {
            var groups = await GetGroupsAsync(client, authenticator, cancellationToken);
            return groups.Select(g => new PowerBiWorkspaceMetadata { Id = g.Id, Name = g.Name }).ToArray();
        }, cancellationToken);
    }

    public Task<PowerBiDatasetMetadata[]> GetDatasetsListAsync(WorkspaceId workspaceId, CancellationToken cancellationToken)
    {
        return RunAsync(async (client, authenticator) =>
        {
            var workspace = await ResolveWorkspaceAsync(client, authenticator, workspaceId, cancellationToken);
            var datasets = await GetDatasetsAsync(client, authenticator, workspace, cancellationToken);
            return datasets.Select(d => new PowerBiDatasetMetadata { Id = d.Id, Name = d.Name, IsRefreshable = d.IsRefreshable }).ToArray();
        }, cancellationToken);
    }

    /// <summary>
    /// The tables of a push dataset ("Datasets - Get Tables"; the service answers it for push datasets only).
    /// </summary>
    public Task<PowerBiDatasetTableMetadata[]> GetDatasetTablesListAsync(WorkspaceId workspaceId, string datasetName, CancellationToken cancellationToken)
    {
        return RunAsync(async (client, authenticator) =>
        {
            var workspace = await ResolveWorkspaceAsync(client, authenticator, workspaceId, cancellationToken);
            var dataset = await GetDatasetByNameAsync(client, authenticator, workspace, datasetName, cancellationToken);
            var tables = await GetResultOrFailAsync(client, authenticator,
                c => c.DatasetClient.GetTablesAsync(workspace.WorkspaceGuid, dataset.Id, cancellationToken), cancellationToken);
            return (tables?.Value ?? []).Select(t => new PowerBiDatasetTableMetadata { Name = t.Name }).ToArray();
        }, cancellationToken);
    }

    /// <summary>
    /// The tables of a semantic model, hidden ones included, read with the DAX query INFO.TABLES().
    /// </summary>
    public Task<SemanticModelTableInfoDto[]> GeSemanticModelTablesListByNameAsync(WorkspaceId workspaceId, string datasetName, CancellationToken cancellationToken)
    {
        return RunAsync(async (client, authenticator) =>
        {
            var workspace = await ResolveWorkspaceAsync(client, authenticator, workspaceId, cancellationToken);
            var dataset = await GetDatasetByNameAsync(client, authenticator, workspace, datasetName, cancellationToken);
            var query = PowerBiExecuteQueryRequestDto.FromDaxQuery(new DaxQuery.EvaluateInfoTables());
            var rows = await GetResultOrFailAsync(client, authenticator,
                c => c.DatasetClient.ExecuteQueryToDtoAsync<SemanticModelTableInfoDto>(workspace.WorkspaceGuid, dataset.Id, query, cancellationToken),
                cancellationToken);
            return (rows ?? new List<SemanticModelTableInfoDto>()).ToArray();
        }, cancellationToken);
    }

    /// <summary>The dataflows of a named workspace ("My workspace" holds none the API lists).</summary>
    public Task<PowerBiDataflowMetadata[]> GetDataflowsListAsync(WorkspaceId workspaceId, CancellationToken cancellationToken)
    {
        return RunAsync(async (client, authenticator) =>
        {
            var workspace = await ResolveWorkspaceAsync(client, authenticator, workspaceId, cancellationToken);
            var workspaceGuid = workspace.GetWorkspaceRealGuid();
            var dataflows = new Dictionary<Guid, DataflowListItemDto>();
            var skip = 0;
            while (true)
            {
                var page = await GetResultOrFailAsync(client, authenticator,
                    c => c.DataflowClient.GetDataflowsListAsync(workspaceGuid, PageSize, skip, cancellationToken), cancellationToken);
                var items = page?.Value ?? [];
                foreach (var d in items)
                    dataflows[d.Id] = d;
                if (items.Length < PageSize)
                    break;
                skip += items.Length;
                cancellationToken.ThrowIfCancellationRequested();
            }
            return dataflows.Values.Select(d => new PowerBiDataflowMetadata { Name = d.Name }).ToArray();
        }, cancellationToken);
    }

    public Task<PowerBiReportPageMetadata[]> GetReportPagesListAsync(WorkspaceId workspaceId, string reportName, CancellationToken cancellationToken)
    {
        return RunAsync(async (client, authenticator) =>
        {
            var workspace = await ResolveWorkspaceAsync(client, authenticator, workspaceId, cancellationToken);
            var report = await GetReportByNameAsync(client, authenticator, workspace, reportName, cancellationToken);
            var pages = await GetResultOrFailAsync(client, authenticator,
                c => c.ReportClient.GetReportPagesAsync(workspace.WorkspaceGuid, report.Id, cancellationToken), cancellationToken);
            return (pages?.Value ?? []).Select(p => new PowerBiReportPageMetadata { Name = p.Name, DisplayName = p.DisplayName, Order = p.Order }).ToArray();
        }, cancellationToken);
    }

    /// <summary>
    /// The semantic model a report reads: its tables (INFO.TABLES()) with their columns (INFO.COLUMNS()),
    /// hidden ones included.
    /// </summary>
    public Task<PowerBiSemanticModelDescriptor> GetSemanticModelDescriptorForReportAsync(WorkspaceId workspaceId, string reportName, CancellationToken cancellationToken)
    {
        return RunAsync(async (client, authenticator) =>
        {
            var workspace = await ResolveWorkspaceAsync(client, authenticator, workspaceId, cancellationToken);
            var report = await GetReportByNameAsync(client, authenticator, workspace, reportName, cancellationToken);
            if (string.IsNullOrEmpty(report.DatasetId))
                throw new Exception($"Report '{reportName}' reads no semantic model.");
            var dataset = await GetResultOrFailAsync(client, authenticator,
                c => c.DatasetClient.GetDatasetAsync(workspace.WorkspaceGuid, report.DatasetId, cancellationToken), cancellationToken);

            var tablesQuery = PowerBiExecuteQueryRequestDto.FromDaxQuery(new DaxQuery.EvaluateInfoTables());
            var tables = await GetResultOrFailAsync(client, authenticator,
                c => c.DatasetClient.ExecuteQueryToDtoAsync<SemanticModelTableInfoDto>(workspace.WorkspaceGuid, report.DatasetId, tablesQuery, cancellationToken),
                cancellationToken) ?? new List<SemanticModelTableInfoDto>();
            var columnsQuery = PowerBiExecuteQueryRequestDto.FromDaxQuery(new DaxQuery.EvaluateInfoColumns());
            var columns = await GetResultOrFailAsync(client, authenticator,
                c => c.DatasetClient.ExecuteQueryToDtoAsync<SemanticModelColumnInfoDto>(workspace.WorkspaceGuid, report.DatasetId, columnsQuery, cancellationToken),
                cancellationToken) ?? new List<SemanticModelColumnInfoDto>();

            var descriptor = new PowerBiSemanticModelDescriptor { Id = report.DatasetId, Name = dataset?.Name ?? string.Empty };
            foreach (var table in tables)
            {
                descriptor.Tables.Add(new PowerBiTableDescriptor
                {
                    Id = (int)table.Id,
                    Name = table.Name,
                    Columns = columns.Where(col => col.TableId == table.Id).Select(col => new PowerBiColumnDescriptor
                    {
                        Id = (int)col.Id,
                        TableId = (int)col.TableId,
                        Name = string.IsNullOrEmpty(col.ExplicitName) ? col.InferredName ?? string.Empty : col.ExplicitName,
                        IsHidden = col.IsHidden,
                        ExplicitDataType = ToColumnType(col.ExplicitDataType),
                        InferredDataType = ToColumnType(col.InferredDataType)
                    }).ToList()
                });
            }
            return descriptor;
        }, cancellationToken);
    }

    /// <summary>
    /// The model's data type codes (String 2, Int64 6, Double 8, DateTime 9, Decimal 10, Boolean 11); the
    /// others (Automatic, Binary, Variant, Unknown) are Unknown.
    /// </summary>
    private static PowerBiColumnType ToColumnType(int dataType)
    {
        return dataType switch
        {
            2 => PowerBiColumnType.String,
            6 => PowerBiColumnType.Int64,
            8 => PowerBiColumnType.Double,
            9 => PowerBiColumnType.DateTime,
            10 => PowerBiColumnType.Decimal,
            11 => PowerBiColumnType.Boolean,
            _ => PowerBiColumnType.Unknown
        };
    }

    /// <summary>
    /// Signs in from the connector and runs the requests on one client (PowerBiAssetDriver runs its own
    /// lists through it too).
    /// </summary>
    internal async Task<T> RunAsync<T>(Func<PowerBiClient, Common.Azure.IAzureAuthenticator, Task<T>> work, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var authenticator = PowerBiAuthenticator.BuildFrom(dataConnector);
        var accessToken = await authenticator.GetAccessTokenAsync(cancellationToken);
        using var client = new PowerBiClient(accessToken);
        return await work(client, authenticator);
    }

    /// <summary>
    /// An expired token is renewed once and the request repeated; any other failure is thrown.
    /// </summary>
    internal static async Task<T> GetResultOrFailAsync<T>(PowerBiClient client, Common.Azure.IAzureAuthenticator authenticator,
        Func<PowerBiClient, Task<ApiResult<T>>> request, CancellationToken cancellationToken)
    {
        var result = await request(client);
        if (!result.IsSucceed && result.Error is PowerBiTokenExpiredException)
        {
            client.SetAccessToken(await authenticator.RefreshAccessTokenAsync(cancellationToken));
            result = await request(client);
        }
        if (!result.IsSucceed)
            throw result.Error;
        return result.Data;
    }

    private static async Task<List<GroupListItemDto>> GetGroupsAsync(PowerBiClient client, Common.Azure.IAzureAuthenticator authenticator,
        CancellationToken cancellationToken)
    {
        // Keyed by id, so a workspace repeated across pages is listed once.
        var groups = new Dictionary<Guid, GroupListItemDto>();
        var skip = 0;
        while (true)
        {
            var page = await GetResultOrFailAsync(client, authenticator,
                c => c.GroupClient.GetGroupsListAsync(PageSize, skip, cancellationToken), cancellationToken);
            var items = page?.Value ?? [];
            foreach (var g in items)
                groups[g.Id] = g;
            if (items.Length < PageSize)
                break;
            skip += items.Length;
            cancellationToken.ThrowIfCancellationRequested();
        }
        return groups.Values.ToList();
    }

    internal static async Task<ResolvedWorkspaceId> ResolveWorkspaceAsync(PowerBiClient client, Common.Azure.IAzureAuthenticator authenticator,
        WorkspaceId workspaceId, CancellationToken cancellationToken)
    {
        switch (workspaceId ?? throw new ArgumentNullException(nameof(workspaceId)))
        {
            case WorkspaceId.MyWorkspace:
                return new ResolvedWorkspaceId(workspaceId, FSharpOption<Guid>.None);
            case WorkspaceId.NamedWorkspace named:
                var groups = await GetGroupsAsync(client, authenticator, cancellationToken);
                var group = groups.FirstOrDefault(g => string.Equals(g.Name, named.Name, StringComparison.OrdinalIgnoreCase))
                    ?? throw new Exception($"Workspace {named.Name} can't be resolved. May be it does not exist?");
                return new ResolvedWorkspaceId(workspaceId, group.Id);
            default:
                throw new NotSupportedException();
        }
    }

    private static async Task<DatasetMetadataDto[]> GetDatasetsAsync(PowerBiClient client, Common.Azure.IAzureAuthenticator authenticator,
        ResolvedWorkspaceId workspace, CancellationToken cancellationToken)
    {
        var datasets = await GetResultOrFailAsync(client, authenticator,
            c => c.DatasetClient.GetDatasetsListAsync(workspace.WorkspaceGuid, cancellationToken), cancellationToken);
        return datasets?.Value ?? [];
    }

    private static async Task<DatasetMetadataDto> GetDatasetByNameAsync(PowerBiClient client, Common.Azure.IAzureAuthenticator authenticator,
        ResolvedWorkspaceId workspace, string datasetName, CancellationToken cancellationToken)
    {
        StringUtil.EnsureNonEmptyStringArgument(datasetName, nameof(datasetName));
        var datasets = await GetDatasetsAsync(client, authenticator, workspace, cancellationToken);
        return SingleByName(datasets, d => d.Name, datasetName)
            ?? throw new Exception($"Dataset '{datasetName}' not found in workspace '{workspace.WorkspaceId}'.");
    }

    private static async Task<ReportMetadataDto> GetReportByNameAsync(PowerBiClient client, Common.Azure.IAzureAuthenticator authenticator,
        ResolvedWorkspaceId workspace, string reportName, CancellationToken cancellationToken)
    {
        StringUtil.EnsureNonEmptyStringArgument(reportName, nameof(reportName));
        var reports = await GetResultOrFailAsync(client, authenticator,
            c => c.ReportClient.GetReportsListAsync(workspace.WorkspaceGuid, cancellationToken), cancellationToken);
        return SingleByName(reports?.Value, r => r.Name, reportName)
            ?? throw new Exception($"Report '{reportName}' not found in workspace '{workspace.WorkspaceId}'.");
    }

    /// <summary>The one item of that name (ignoring case), null for none; two of one name are an error.</summary>
    private static T SingleByName<T>(IEnumerable<T> items, Func<T, string> nameOf, string name) where T : class
    {
        var found = items?.Where(x => string.Equals(nameOf(x), name, StringComparison.InvariantCultureIgnoreCase)).ToArray();
        return found switch
        {
            null or { Length: 0 } => null,
            { Length: 1 } => found[0],
            _ => throw new Exception($"Multiple entities with name {name}")
        };
    }
}
