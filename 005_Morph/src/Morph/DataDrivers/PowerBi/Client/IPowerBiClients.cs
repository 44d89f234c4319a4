using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.DataDrivers.PowerBi.Client.Dto;
using Morph.DataDrivers.RestApi;
using Morph.DataDrivers.RestApi.Model;

namespace Morph.DataDrivers.PowerBi.Client;

/// <summary>Workspace (group) requests of the Power BI REST API.</summary>
public interface IPowerBiGroupClient
{
    Task<ApiResult<GroupsListResponseDto>> GetGroupsListAsync(FSharpOption<int> top, FSharpOption<int> skip, CancellationToken cancellationToken);
}

/// <summary>Dashboard requests of the Power BI REST API.</summary>
public interface IPowerBiDashboardClient
{
    Task<ApiResult<DashboardsListResponseDto>> GetDashboardsListAsync(FSharpOption<Guid> workSpaceId, CancellationToken cancellationToken);

    Task<ApiResult<DashboardEmbedTokenResponseDto>> GenerateViewTokenAsync(Guid workspaceId, Guid dashboardId, CancellationToken cancellationToken);
}

/// <summary>Dataflow requests of the Power BI REST API.</summary>
public interface IPowerBiDataflowClient
{
    Task<ApiResult<DataflowsListResponseDto>> GetDataflowsListAsync(Guid workSpaceId, FSharpOption<int> top, FSharpOption<int> skip, CancellationToken cancellationToken);

    Task<ApiResult<NoContentResult>> RefreshDataflowAsync(Guid workSpaceId, Guid dataflowId, RefreshDataflowRequestDto requestDto, CancellationToken cancellationToken);
}

/// <summary>Report requests of the Power BI REST API.</summary>
public interface IPowerBiReportClient
{
    Task<ApiResult<ReportsListResponseDto>> GetReportsListAsync(FSharpOption<Guid> workSpaceId, CancellationToken cancellationToken);

    Task<ApiResult<ExportJobDto>> ExportToFileAsync(FSharpOption<Guid> workSpaceId, string reportId, ExportToFileRequestDto requestDto, CancellationToken cancellationToken);

    Task<ApiResult<ExportJobDto>> GetExportToFileStatusAsync(FSharpOption<Guid> workSpaceId, string reportId, string exportId, CancellationToken cancellationToken);

    Task<ApiResult<System.IO.Stream>> GetFileOfExportToFileAsync(FSharpOption<Guid> workSpaceId, string reportId, string exportId, CancellationToken cancellationToken);

    Task<ApiResult<ReportPagesResponseDto>> GetReportPagesAsync(FSharpOption<Guid> workSpaceId, string reportId, CancellationToken cancellationToken);

    ExportToFileRequestDto BuildExportToFileBody(Morph.DataDrivers.PowerBi.Requests.ExportReportToFileRequest request);
}

/// <summary>Dataset (semantic model) requests of the Power BI REST API.</summary>
public interface IPowerBiDatasetClient
{
    Task<ApiResult<Newtonsoft.Json.Linq.JToken>> ExecuteQueryAsync(FSharpOption<Guid> workSpaceId, string datasetId, PowerBiExecuteQueryRequestDto query, CancellationToken token);

    Task<ApiResult<NoContentResult>> PushRowsAsync(FSharpOption<Guid> workSpaceId, string datasetKey, string tableName, System.IO.Stream jsonStream, CancellationToken cancellationToken);

    Task<ApiResult<DatasetsListResponseDto>> GetDatasetsListAsync(FSharpOption<Guid> workSpaceId, CancellationToken cancellationToken);

    Task<ApiResult<DatasetTablesListResponseDto>> GetTablesAsync(FSharpOption<Guid> workSpaceId, string datasetKey, CancellationToken cancellationToken);

    Task<ApiResult<string>> PutTableAsync(FSharpOption<Guid> workSpaceId, string datasetKey, PutDatasetTableRequestDto requestDto, CancellationToken cancellationToken);

    Task<ApiResult<NoContentResult>> RefreshDatasetAsync(FSharpOption<Guid> workSpaceId, string datasetKey, RefreshDatasetRequestDto requestDto, CancellationToken cancellationToken);

    Task<ApiResult<PostDatasetResponseDto>> PostDatasetAsync(FSharpOption<Guid> workSpaceId, PostDatasetRequestDto requestDto, CancellationToken cancellationToken);
}
