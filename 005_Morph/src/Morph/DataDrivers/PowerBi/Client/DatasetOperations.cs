/*
 * Wraps dataset REST calls (row push and delete, dataset and table reads, creation, table
 * definition and refresh) on top of PowerBiBaseClient. Every method validates its arguments,
 * builds a relative request URI and hands it to the base class's GetAsyncApiResult or
 * SendAsyncApiResult, returning that ApiResult unchanged. When the optional workspace id is Some,
 * the path begins with that GUID; when it is None, the path begins at "datasets". The class holds
 * no state of its own, so its methods can be called in any order on one instance.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.PowerBi.Client.Dto;
using Morph.DataDrivers.RestApi;
using Morph.DataDrivers.RestApi.Model;
using Morph.FSContracts;

namespace Morph.DataDrivers.PowerBi.Client
{
    /// <summary>
    /// Each method here is independent of the others and only differs in HTTP verb, path suffix,
    /// body and result type.
    /// </summary>
    public sealed class DatasetOperations : PowerBiBaseClient, IDatasetOperations
    {
        /// <summary>
        /// Both arguments go straight to the base constructor with no checks here.
        /// </summary>
        public DatasetOperations(HttpClient httpClient, IHasCredentials credentials) : base(httpClient, credentials)
        {
        }

        public async Task<ApiResult<NoContentResult>> PushRowsAsync(Microsoft.FSharp.Core.FSharpOption<Guid> workSpaceId, string datasetKey,
            string tableName, System.IO.Stream jsonStream, CancellationToken cancellationToken)
        {
            // A whitespace-only key such as "  " is rejected here, not just null or empty. Because
            // the method is async, this exception is stored in the returned Task and appears when
            // the task is awaited, not at the call itself.
            if (string.IsNullOrWhiteSpace(datasetKey)) throw new ArgumentException(Resources.Common_ArgumentNull, nameof(datasetKey));

            if (string.IsNullOrEmpty(tableName)) throw new ArgumentException(Resources.Common_ArgumentNull, nameof(tableName));

            // Key and table name both go through Uri.EscapeDataString, so a table named "Sales Q1"
            // becomes "Sales%20Q1". With Some g the URI is
            // "g/datasets/key/tables/Sales%20Q1/rows"; with None it starts at "datasets/".
            var requestUri = OptionExt.Match(workSpaceId, workSpaceGuid => $"{workSpaceGuid.ToString(Constants.ServiceFormatting)}/datasets/{Uri.EscapeDataString(datasetKey)}/tables/{Uri.EscapeDataString(tableName)}/rows",
                () => $"datasets/{Uri.EscapeDataString(datasetKey)}/tables/{Uri.EscapeDataString(tableName)}/rows");

            // The JSON stream is forwarded as the POST body without being read here.
            return await SendAsyncApiResult<NoContentResult, System.IO.Stream>(
                HttpMethod.Post, requestUri, jsonStream, cancellationToken);
        }

        public async Task<ApiResult<string>> GetDatasetAsync(Microsoft.FSharp.Core.FSharpOption<Guid> workSpaceId,
            string datasetKey, CancellationToken cancellationToken)
        {
            // Only null or empty keys are rejected here; a whitespace-only key passes through and
            // is escaped into the path.
            if (string.IsNullOrEmpty(datasetKey)) throw new ArgumentException(Resources.Common_ArgumentNull, nameof(datasetKey));

            // The same workspace-or-root prefix rule applies, ending at the dataset segment with
            // no suffix.
            var requestUri = OptionExt.Match(workSpaceId, workSpaceGuid => $"{workSpaceGuid.ToString(Constants.ServiceFormatting)}/datasets/{Uri.EscapeDataString(datasetKey)}",
                () => $"datasets/{Uri.EscapeDataString(datasetKey)}");

            return await GetAsyncApiResult<string>(requestUri, cancellationToken);
        }

        public async Task<ApiResult<DatasetsListResponseDto>> GetDatasetsListAsync(Microsoft.FSharp.Core.FSharpOption<Guid> workSpaceId, CancellationToken cancellationToken)
        {
            // There is nothing to validate; None yields the bare relative path "datasets".
            var requestUri = OptionExt.Match(workSpaceId, workSpaceGuid => $"{workSpaceGuid.ToString(Constants.ServiceFormatting)}/datasets", () => "datasets");

            return await GetAsyncApiResult<DatasetsListResponseDto>(requestUri, cancellationToken);
        }

        public async Task<ApiResult<DatasetTablesListResponseDto>> GetTablesAsync(
            Microsoft.FSharp.Core.FSharpOption<Guid> workSpaceId, string datasetKey, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(datasetKey)) throw new ArgumentException(Resources.Common_ArgumentNull, nameof(datasetKey));

            // The path gains a "/tables" suffix after the escaped dataset key.
            var requestUri = OptionExt.Match(workSpaceId, workSpaceGuid => $"{workSpaceGuid.ToString(Constants.ServiceFormatting)}/datasets/{Uri.EscapeDataString(datasetKey)}/tables",
                () => $"datasets/{Uri.EscapeDataString(datasetKey)}/tables");

            return await GetAsyncApiResult<DatasetTablesListResponseDto>(requestUri, cancellationToken);
        }

        public async Task<ApiResult<string>> DeleteRowsAsync(Microsoft.FSharp.Core.FSharpOption<Guid> workSpaceId,
            string datasetKey, string tableName, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(datasetKey)) throw new ArgumentException(Resources.Common_ArgumentNull, nameof(datasetKey));

            // Both checks run before the URI is built, so no request is attempted with a missing
            // segment.
            if (string.IsNullOrEmpty(tableName)) throw new ArgumentException(Resources.Common_ArgumentNull, nameof(tableName));

            var requestUri = OptionExt.Match(workSpaceId, workSpaceGuid => $"{workSpaceGuid.ToString(Constants.ServiceFormatting)}/datasets/{Uri.EscapeDataString(datasetKey)}/tables/{Uri.EscapeDataString(tableName)}/rows",
                () => $"datasets/{Uri.EscapeDataString(datasetKey)}/tables/{Uri.EscapeDataString(tableName)}/rows");
            
            // DELETE carries no body: null is passed, and the object type argument only fills the
            // generic body parameter.
            return await SendAsyncApiResult<string, object>(HttpMethod.Delete, requestUri, null, cancellationToken);
        }

        public async Task<ApiResult<string>> DeleteDatasetAsync(Microsoft.FSharp.Core.FSharpOption<Guid> workSpaceId, string datasetKey, CancellationToken cancellationToken)
        {
            // Validation matches GetDatasetAsync: null or empty keys throw, whitespace-only keys
            // do not.
            if (string.IsNullOrEmpty(datasetKey)) throw new ArgumentException(Resources.Common_ArgumentNull, nameof(datasetKey));

            // The dataset key is percent-escaped so it stays one path segment.
            var requestUri = OptionExt.Match(workSpaceId, workSpaceGuid => $"{workSpaceGuid.ToString(Constants.ServiceFormatting)}/datasets/{Uri.EscapeDataString(datasetKey)}",
                () => $"datasets/{Uri.EscapeDataString(datasetKey)}");

            return await SendAsyncApiResult<string, object>(HttpMethod.Delete, requestUri, null, cancellationToken);
        }

        public async Task<ApiResult<string>> PutTableAsync(Microsoft.FSharp.Core.FSharpOption<Guid> workSpaceId, string datasetKey, PutDatasetTableRequestDto requestDto,
            CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(datasetKey)) throw new ArgumentException(Resources.Common_ArgumentNull, nameof(datasetKey));

            // The DTO is null-checked before its Name is read, so a null DTO raises
            // ArgumentNullException instead of NullReferenceException.
            if (requestDto == null) throw new ArgumentNullException(nameof(requestDto));

            var tableName = requestDto.Name;

            // The table segment of the URI comes from the DTO's own Name, so path and body name
            // the same table. An empty Name is reported under the parameter name "tableName".
            if (string.IsNullOrEmpty(tableName)) throw new ArgumentException(Resources.Common_ArgumentNull, nameof(tableName));

            var requestUri = OptionExt.Match(workSpaceId, workSpaceGuid => $"{workSpaceGuid.ToString(Constants.ServiceFormatting)}/datasets/{Uri.EscapeDataString(datasetKey)}/tables/{Uri.EscapeDataString(tableName)}",
                () => $"datasets/{Uri.EscapeDataString(datasetKey)}/tables/{Uri.EscapeDataString(tableName)}");

            // PUT sends the whole DTO as the body to the table path, which has no "/rows" suffix.
            return await SendAsyncApiResult<string, PutDatasetTableRequestDto>(HttpMethod.Put, requestUri, requestDto, cancellationToken);
        }

        public async Task<ApiResult<NoContentResult>> RefreshDatasetAsync(Microsoft.FSharp.Core.FSharpOption<Guid> workSpaceId,
            string datasetKey, RefreshDatasetRequestDto requestDto, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(datasetKey)) throw new ArgumentException(Resources.Common_ArgumentNull, nameof(datasetKey));

            // Both the key and the DTO must be present, because the DTO becomes the POST body.
            if (requestDto == null) throw new ArgumentNullException(nameof(requestDto));

            var requestUri = OptionExt.Match(workSpaceId, workSpaceGuid => $"{workSpaceGuid.ToString(Constants.ServiceFormatting)}/datasets/{Uri.EscapeDataString(datasetKey)}/refreshes",
                () => $"datasets/{Uri.EscapeDataString(datasetKey)}/refreshes");

            // The body goes to the "/refreshes" path, and the result is typed NoContentResult.
            return await SendAsyncApiResult<NoContentResult, RefreshDatasetRequestDto>(HttpMethod.Post, requestUri, requestDto, cancellationToken);
        }

        public async Task<ApiResult<PostDatasetResponseDto>> PostDatasetAsync(Microsoft.FSharp.Core.FSharpOption<Guid> workSpaceId, PostDatasetRequestDto requestDto,
            CancellationToken cancellationToken)
        {
            // No dataset key is taken, because the dataset is created from the DTO itself.
            if (requestDto == null) throw new ArgumentNullException(nameof(requestDto));

            // Here the workspace GUID is interpolated with its default ToString, the hyphenated
            // "D" form, instead of being formatted with Constants.ServiceFormatting.
            var requestUri = OptionExt.Match(workSpaceId, workSpaceGuid => $"{workSpaceGuid}/datasets", () => "datasets");

            return await SendAsyncApiResult<PostDatasetResponseDto, PostDatasetRequestDto>(HttpMethod.Post, requestUri, requestDto, cancellationToken);
        }
    }
}
