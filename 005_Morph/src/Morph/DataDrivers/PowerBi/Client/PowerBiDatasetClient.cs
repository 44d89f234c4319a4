/*
 * Wraps the Power BI dataset REST endpoints: each public method checks its arguments, builds a
 * relative path and passes it to the base class's send or get helper, which returns an ApiResult.
 * Every path is rooted at "groups/{workspaceId}/" when a workspace id is given and at "datasets"
 * otherwise. ExecuteQueryToDtoAsync builds on ExecuteQueryAsync and turns the first table's rows
 * into typed objects. The class keeps no state of its own; the HttpClient and token provider go
 * straight to the base class.
 */
namespace Morph.DataDrivers.PowerBi.Client;

using Morph.DataDrivers.PowerBi.Client.Dto;
using Morph.FSContracts;
using RestApi;
using RestApi.Model;

using System.Net.Http;

using Microsoft.FSharp.Core;

using Newtonsoft.Json.Linq;

public sealed class PowerBiDatasetClient(HttpClient httpClient, PowerBiBaseClient.AccessTokenProvider tokenProvider)
    : PowerBiBaseClient(httpClient, tokenProvider), IPowerBiDatasetClient
{
	public async Task<ApiResult<JToken>> ExecuteQueryAsync(FSharpOption<Guid> workSpaceId, string datasetId, PowerBiExecuteQueryRequestDto query, CancellationToken token)
	{
		// Some(id) gives "groups/{id}/datasets/{datasetId}/executeQueries" and None gives
		// "datasets/{datasetId}/executeQueries".
		var relativeUrl = workSpaceId.Match(
			x => $"groups/{x}/datasets/{datasetId}/executeQueries",
			() => $"datasets/{datasetId}/executeQueries");

		// The path is built before this check, but nothing is sent until the check passes.
		if (query == null)
			throw new ArgumentNullException(nameof(query));

		return await SendAsyncApiResult<JToken, PowerBiExecuteQueryRequestDto>(HttpMethod.Post, relativeUrl, query, token);
	}

	/// <summary>
	/// Executes a DAX query against a Power BI dataset and deserializes the result into a list of <typeparamref name="TDto"/>.
	/// Expects the standard Power BI response shape: { "results": [ { "tables": [ { "rows": [ ... ] } ] } ] }
	/// </summary>
	public async Task<ApiResult<List<TDto>>> ExecuteQueryToDtoAsync<TDto>(
		FSharpOption<Guid> workspaceId,
		string datasetName,
		PowerBiExecuteQueryRequestDto query,
		CancellationToken cancellationToken)
	{
		// Cancellation is checked before any request is started.
		cancellationToken.ThrowIfCancellationRequested();

		var result = await ExecuteQueryAsync(workspaceId, datasetName, query, cancellationToken);

		// A failure is passed on as a Fail of the new result type, keeping the same error, status
		// code and headers.
		if (!result.IsSucceed)
			return ApiResult<List<TDto>>.Fail(result.Error, result.HttpStatusCode, result.HttpResponseHeaders);

		// A success with no body throws rather than returning Fail, so callers must handle both
		// outcomes.
		if (result.Data == null)
			throw new PowerBiException("Response was null in ExecuteQueryToDtoAsync processing", null);

		// Only the first result's first table is read; any further results or tables are ignored,
		// e.g. "results[1]" never appears in the output.
		var rows = result.Data
			.SelectToken("results[0].tables[0].rows");

		// If the token path is missing, rows is null and an Ok result with a null list is
		// returned; an empty rows array gives an empty list.
		var values = rows?
			.Select(row => row.ToObject<TDto>())
			.ToList();

		return ApiResult<List<TDto>>.Ok(values, result.HttpStatusCode, result.HttpResponseHeaders);
	}

	public async Task<ApiResult<NoContentResult>> PushRowsAsync(FSharpOption<Guid> workSpaceId, string datasetKey, string tableName, Stream jsonStream, CancellationToken cancellationToken)
	{
		// This check rejects whitespace-only keys, while the other methods only reject null or
		// empty ones.
		if (string.IsNullOrWhiteSpace(datasetKey))
			throw new ArgumentException("datasetKey is null or empty", nameof(datasetKey));
		if (string.IsNullOrEmpty(tableName))
			throw new ArgumentException("tableName is null or empty", nameof(tableName));

		// Key and table name are percent-escaped, so a table named "Sales Data" becomes
		// "Sales%20Data" in the path.
		var relativeUrl = workSpaceId.Match(
			x => $"groups/{x}/datasets/{Uri.EscapeDataString(datasetKey)}/tables/{Uri.EscapeDataString(tableName)}/rows",
			() => $"datasets/{Uri.EscapeDataString(datasetKey)}/tables/{Uri.EscapeDataString(tableName)}/rows");

		// The stream is sent as the POST body without being read or checked here.
		return await SendAsyncApiResult<NoContentResult, Stream>(HttpMethod.Post, relativeUrl, jsonStream, cancellationToken);
	}

	public async Task<ApiResult<DatasetMetadataDto>> GetDatasetAsync(FSharpOption<Guid> workSpaceId, string datasetKey, CancellationToken cancellationToken)
	{
		if (string.IsNullOrEmpty(datasetKey))
			throw new ArgumentException("datasetKey is null or empty", nameof(datasetKey));

		// Some(id) gives "groups/{id}/datasets/{key}"; None gives "datasets/{key}".
		var relativeUrl = workSpaceId.Match(
			x => $"groups/{x}/datasets/{Uri.EscapeDataString(datasetKey)}",
			() => $"datasets/{Uri.EscapeDataString(datasetKey)}");

		return await GetAsyncApiResult<DatasetMetadataDto>(relativeUrl, cancellationToken);
	}

	public async Task<ApiResult<DatasetsListResponseDto>> GetDatasetsListAsync(FSharpOption<Guid> workSpaceId, CancellationToken cancellationToken)
	{
		// This method takes no key, so there is nothing to check before building the path.
		var relativeUrl = workSpaceId.Match(
			x => $"groups/{x}/datasets",
			() => "datasets");

		return await GetAsyncApiResult<DatasetsListResponseDto>(relativeUrl, cancellationToken);
	}

	public async Task<ApiResult<DatasetTablesListResponseDto>> GetTablesAsync(FSharpOption<Guid> workSpaceId, string datasetKey, CancellationToken cancellationToken)
	{
		if (string.IsNullOrEmpty(datasetKey))
			throw new ArgumentException("datasetKey is null or empty", nameof(datasetKey));

		// This path is the dataset path with "/tables" appended.
		var relativeUrl = workSpaceId.Match(
			x => $"groups/{x}/datasets/{Uri.EscapeDataString(datasetKey)}/tables",
			() => $"datasets/{Uri.EscapeDataString(datasetKey)}/tables");

		return await GetAsyncApiResult<DatasetTablesListResponseDto>(relativeUrl, cancellationToken);
	}

	public async Task<ApiResult<string>> DeleteRowsAsync(FSharpOption<Guid> workSpaceId, string datasetKey, string tableName, CancellationToken cancellationToken)
	{
		if (string.IsNullOrEmpty(datasetKey))
			throw new ArgumentException("datasetKey is null or empty", nameof(datasetKey));
		if (string.IsNullOrEmpty(tableName))
			throw new ArgumentException("tableName is null or empty", nameof(tableName));

		// The path is the same one PushRowsAsync posts to; only the HTTP method differs.
		var relativeUrl = workSpaceId.Match(
			x => $"groups/{x}/datasets/{Uri.EscapeDataString(datasetKey)}/tables/{Uri.EscapeDataString(tableName)}/rows",
			() => $"datasets/{Uri.EscapeDataString(datasetKey)}/tables/{Uri.EscapeDataString(tableName)}/rows");

		// DELETE passes null as the body, so the request type argument only satisfies the generic
		// signature.
		return await SendAsyncApiResult<string, Marker>(
			HttpMethod.Delete,
			relativeUrl,
			null,
			cancellationToken
		);
	}

	public async Task<ApiResult<string>> DeleteDatasetAsync(FSharpOption<Guid> workSpaceId, string datasetKey, CancellationToken cancellationToken)
	{
		if (string.IsNullOrEmpty(datasetKey))
			throw new ArgumentException("datasetKey is null or empty", nameof(datasetKey));

		// The path is the same one GetDatasetAsync reads; DELETE acts on the whole dataset.
		var relativeUrl = workSpaceId.Match(
			x => $"groups/{x}/datasets/{Uri.EscapeDataString(datasetKey)}",
			() => $"datasets/{Uri.EscapeDataString(datasetKey)}");

		return await SendAsyncApiResult<string, Marker>(
			HttpMethod.Delete,
			relativeUrl,
			null,
			cancellationToken
		);
	}
	public async Task<ApiResult<string>> PutTableAsync(FSharpOption<Guid> workSpaceId, string datasetKey, PutDatasetTableRequestDto requestDto, CancellationToken cancellationToken)
	{
		if (string.IsNullOrEmpty(datasetKey))
			throw new ArgumentException("datasetKey is null or empty", nameof(datasetKey));
		if (requestDto == null)
			throw new ArgumentNullException(nameof(requestDto));
		// The table name in the path comes from the body, so the path and the body always name the
		// same table.
		var tableName = requestDto.Name;
		if (string.IsNullOrEmpty(tableName))
			throw new ArgumentException("tableName is null or empty", nameof(tableName));

		var relativeUrl = workSpaceId.Match(
			x => $"groups/{x}/datasets/{Uri.EscapeDataString(datasetKey)}/tables/{Uri.EscapeDataString(tableName)}",
			() => $"datasets/{Uri.EscapeDataString(datasetKey)}/tables/{Uri.EscapeDataString(tableName)}");

		return await SendAsyncApiResult<string, PutDatasetTableRequestDto>(
			HttpMethod.Put,
			relativeUrl,
			requestDto,
			cancellationToken
		);
	}

	public async Task<ApiResult<NoContentResult>> RefreshDatasetAsync(FSharpOption<Guid> workSpaceId, string datasetKey, RefreshDatasetRequestDto requestDto, CancellationToken cancellationToken)
	{
		if (string.IsNullOrEmpty(datasetKey))
			throw new ArgumentException("datasetKey is null or empty", nameof(datasetKey));
		if (requestDto == null)
			throw new ArgumentNullException(nameof(requestDto));

		// POST to "/refreshes" with the given request body, e.g. "datasets/{key}/refreshes" when
		// no workspace id is given.
		var relativeUrl = workSpaceId.Match(
			x => $"groups/{x}/datasets/{Uri.EscapeDataString(datasetKey)}/refreshes",
			() => $"datasets/{Uri.EscapeDataString(datasetKey)}/refreshes");

		return await SendAsyncApiResult<NoContentResult, RefreshDatasetRequestDto>(
			HttpMethod.Post,
			relativeUrl,
			requestDto,
			cancellationToken
		);
	}

	public async Task<ApiResult<PostDatasetResponseDto>> PostDatasetAsync(FSharpOption<Guid> workSpaceId, PostDatasetRequestDto requestDto, CancellationToken cancellationToken)
	{
		if (requestDto == null)
			throw new ArgumentNullException(nameof(requestDto));

		// This is the same collection path GetDatasetsListAsync reads; POST creates a dataset
		// there.
		var relativeUrl = workSpaceId.Match(
			x => $"groups/{x}/datasets",
			() => "datasets");

		return await SendAsyncApiResult<PostDatasetResponseDto, PostDatasetRequestDto>(
			HttpMethod.Post,
			relativeUrl,
			requestDto,
			cancellationToken
		);
	}
}
