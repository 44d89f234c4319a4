/*
 * Wraps a set of Morph server endpoints (shared memory counters, streamed downloads, upload
 * preparation, user search, catalog items, issue lists, issue space settings and device login) so
 * that callers mostly get F# Result values instead of raw HTTP results. Each method builds a
 * request, sends it through the inherited PostAsJson/GetAsJson helpers or the restAdapter with the
 * shared protectionOtpToken, and then turns the ApiResult into Ok or Error, or hands it to
 * MapOrFail. Most calls tag the request with a new EndpointRequestModel carrying a dashless GUID.
 * User search and issue listing loop over cursor-paged responses until a stop condition is met.
 * Authenticate throws on an error response instead of returning a Result.
 */
using System.Net.Http.Json;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Boards.Issues;
using Morph.CSContracts.Catalog;
using Morph.DataDrivers.ExtendedMorphSdk.Dto;
using Morph.DataDrivers.ExtendedMorphSdk.Model;
using Morph.FSContracts;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Events;
using Morph.Server.Sdk.Exceptions;
using Morph.Server.Sdk.Helper;
using Morph.Server.Sdk.Model;
using Morph.Server.Sdk.Model.InternalModels;
using Newtonsoft.Json.Linq;

namespace Morph.DataDrivers.ExtendedMorphSdk;

public sealed partial class ExtendedMorphServerApiClient : MorphServerApiClient, IExtendedMorphServerApiClient
{

    /// <summary>
    /// Asks the server to add incrementBy to a named shared memory value within the given solution
    /// run, and returns the new number as a Cell. A failed request comes back as Error and is not
    /// thrown.
    /// </summary>
    public async Task<FSharpResult<Cell, Exception>> IncrementSharedMemoryValue(ApiSession session, string sharedMemoryName, decimal incrementBy,
        MutableStateProvider.MissingKeyBehavior missingKeyBehavior, Guid solutionRunId, CancellationToken cancellationToken)
    {
        // Only MissingKeyBehavior.Fail maps to Fail. Any other value of the F# enum becomes
        // StartWithZero, so a missing key is then treated as 0 before the increment.
        IncrementSharedMemoryValueDto incrementSharedMemoryValueDto = new()
        {
            SolutionRunId = solutionRunId,
            SharedMemoryName = sharedMemoryName,
            IncrementBy = incrementBy,
            MissingKeyBehavior = missingKeyBehavior == MutableStateProvider.MissingKeyBehavior.Fail
                ? MutableStateMissingKeyBehavior.Fail
                : MutableStateMissingKeyBehavior.StartWithZero
        };

        // In debug mode the call waits 15 seconds before it sends anything. If the token is
        // cancelled during that wait, Task.Delay throws instead of returning an Error result.
        if (protectionOtpToken.IsDebugMode)
            await Task.Delay(TimeSpan.FromMilliseconds(TimeSpan.FromSeconds(15).TotalMilliseconds), cancellationToken);

        // Guid.ToString("N") gives 32 hex digits with no hyphens. A new value is made on each
        // call, so no two requests share a request id.
        ApiResult<SharedMemoryNumberValueDto> res =
            await PostAsJson<SharedMemoryNumberValueDto, IncrementSharedMemoryValueDto>(session, restAdapter.apiUrls.GetSharedMemoryIncrementValue(),
                protectionOtpToken, incrementSharedMemoryValueDto, new EndpointRequestModel(Guid.NewGuid().ToString("N")), cancellationToken);
        // On success only the numeric Value of the response is kept, wrapped with Cell.NewI.
        return res.Success
            ? FSharpResult<Cell, Exception>.NewOk(Cell.NewI(res.Result.Value))
            : FSharpResult<Cell, Exception>.NewError(res.FailureException);
    }

    /// <summary>
    /// Opens a download stream for a file described by successState (its Value plus tracking id and
    /// type). Download progress is reported through TriggerOnDataDownloadProgress while the stream
    /// is read.
    /// </summary>
    public async Task<ServerStreamingData> OpenComputedFileDownloadStreamingAsync(ApiSession session, string spaceName, BigFileRequest successState, CancellationToken cancellationToken)
    {
        ApiResult<FetchFileStreamData> resp = await restAdapter.GetStreamResult(session, spaceName,
            protectionOtpToken, successState.Value, successState.TrackingID, successState.TrackingType,
            TriggerOnDataDownloadProgress,
            cancellationToken);
        // MapOrFail decides what happens on failure. On success the stream, file name and size are
        // repackaged into ServerStreamingData, and the stream is passed on to the caller rather
        // than disposed here.
        return MapOrFail(resp, f => new ServerStreamingData(f.Stream, f.FileName, f.FileSize));
    }

    /// <summary>
    /// Asks the server where and how a file should be uploaded for the given consumer, and returns
    /// the target URL, HTTP method, headers and resource details as a FileUploadContext.
    /// </summary>
    public async Task<FileUploadContext> PrepareForFileUpload(ApiSession session, UploadConsumerDefinition consumerDefinition,
        CancellationToken cancellationToken)
    {

        ApiResult<FileUploadContextDto> resp = await PostAsJson<FileUploadContextDto, UploadConsumerDefinition>(session, restAdapter.apiUrls.GetBeginRunSolutionUploadingByDsUrlOrBda(),
            protectionOtpToken, consumerDefinition, new EndpointRequestModel(Guid.NewGuid().ToString("N")), cancellationToken);
        return MapOrFail(resp, dto =>
        {
            // The response headers are copied into a plain dictionary so the upload step can apply
            // them to its own request.
            Dictionary<string, string> ressDict = dto.Headers.ToDictionary();
            // The consumer type and file name come from the caller's definition, not from the
            // response. The other fields are taken from the server's answer.
            return new FileUploadContext(dto.HttpMethod, dto.UploadTargetUrl, ressDict, consumerDefinition.ConsumerType, dto.ResourceIdentifier,
                dto.ResourceStorageType, consumerDefinition.FileName);
        });
    }

    /// <summary>
    /// Collects every user that matches a login or name by reading the search endpoint page by
    /// page, 100 per request, following the server's cursor.
    /// </summary>
    public async Task<FSharpResult<Model.DiscoveredServerUser[], Exception>> SearchUserByLoginOrName(ApiSession session, string userLoginOrName,
        CancellationToken cancellationToken)
    {
        var allFoundUsers = new List<Model.DiscoveredServerUser>();
        string nextCursor = null;
        var queryParameters = new Dictionary<string, string>()
        {
            { "pageSize", "100" },
            { "searchTerm", userLoginOrName }
        };

        do
        {
            // The URI is rebuilt on each pass so that the current query, which includes the newest
            // cursor after the first page, is encoded into it.
            var u = new Uri(restAdapter.apiUrls.GetUsersSearch());
            UriBuilder uriBuilder = new(u)
            {
                Query = await queryParameters.ToFormUrlEncodedContentParamsAsync()
            };
            // The URL factory ignores its argument and always returns the URI built above.
            ApiResult<UsersDirectorySearchResponseDto> resp =
                await GetAsJson<UsersDirectorySearchResponseDto>(session, iq => Task.FromResult(new SimpleApiHttpHandler.UrlWithParams(uriBuilder.Uri, null)), protectionOtpToken,
                    new EndpointRequestModel(Guid.NewGuid().ToString("N")), cancellationToken);
            // A response that carries an Error is reported with its FailureException. A response
            // that is unsuccessful with no Error gets a generic InvalidOperationException. In both
            // cases the users already collected are dropped.
            if (resp.Error is not null)
                return FSharpResult<Model.DiscoveredServerUser[], Exception>.NewError(resp.FailureException);
            if (!resp.Success)
                return FSharpResult<Model.DiscoveredServerUser[], Exception>.NewError(new InvalidOperationException("Could not get users from the server."));
            allFoundUsers.AddRange(resp.Result.Users.Select(u => new Model.DiscoveredServerUser(u)));
            // A short page ends the loop. The comparison uses the PageSize echoed back by the
            // server, not the 100 that was sent. For example, with 250 matches the pages hold 100,
            // 100 and 50, and the loop stops after the third page because 50 < 100. With exactly
            // 200 matches a third, empty page is still fetched.
            if (resp.Result.Users.Count < resp.Result.PageSize)
                break;
            if (!queryParameters.ContainsKey("cursor"))
                queryParameters.Add("cursor", resp.Result.NextCursor);
            // The next request sends the returned cursor. If it is null or blank, the while
            // condition ends the loop with the users gathered so far.
            nextCursor = resp.Result.NextCursor;
            queryParameters["cursor"] = nextCursor;
        } while (!string.IsNullOrWhiteSpace(nextCursor));

        // Returns an empty array when nothing matched.
        return FSharpResult<Model.DiscoveredServerUser[], Exception>.NewOk(allFoundUsers.ToArray());
    }

    /// <summary>
    /// Fetches the state meanings defined for one catalog, which is passed as the "catalog" query
    /// parameter, and maps each item to a CatalogStateMeaning.
    /// </summary>
    public async Task<FSharpResult<IReadOnlyList<CatalogStateMeaning>, Exception>> ListStateMeanings(ApiSession session, string catalogName,
        CancellationToken cancellationToken)
    {
        ApiResult<CatalogStateMeaningsListDto> resp =
            await GetAsJson<CatalogStateMeaningsListDto>(session, restAdapter.apiUrls.GetDataCatalogGetCatalogStateMeaning().AddQueryParams(new Dictionary<string, string>
            {
                { "catalog", catalogName }
            }),
                protectionOtpToken, new EndpointRequestModel(Guid.NewGuid().ToString("N")), cancellationToken);
        return resp.Success
            ? FSharpResult<IReadOnlyList<CatalogStateMeaning>, Exception>.NewOk(resp.Result.Items.Select(m =>
                    new CatalogStateMeaning(m.Id, m.Name, m.Description, m.StateId, m.IllustrativeRows))
                .ToList())
            : FSharpResult<IReadOnlyList<CatalogStateMeaning>, Exception>.NewError(resp.FailureException);
    }

    public async Task<FSharpResult<CatalogItemBase, Exception>> UpsertWorkflowInCatalog(ApiSession session, CatalogItem catalogItem,
        CancellationToken cancellationToken)
    {
        // Creates or updates a workflow catalog entry and converts the saved entity with
        // ToMdsItemBase.
        ApiResult<CatalogEntityDto> resp = await PostAsJson<CatalogEntityDto, CatalogItem>(session,
            restAdapter.apiUrls.GetDataCatalogWorkflowUpsert(), protectionOtpToken, catalogItem,
            new EndpointRequestModel(Guid.NewGuid().ToString("N")), cancellationToken);
        return resp.Success
            ? FSharpResult<CatalogItemBase, Exception>.NewOk(resp.Result.ToMdsItemBase())
            : FSharpResult<CatalogItemBase, Exception>.NewError(resp.FailureException);
    }

    public async Task<FSharpResult<CatalogItemComputedMetric, Exception>> UpsertComputedMetric(ApiSession session, CatalogItem catalogItem,
        string computedMetricFdmReplicaBlobId, CancellationToken cancellationToken)
    {
        // The replica blob id travels as a query parameter, while the catalog item is the JSON
        // body.
        ApiResult<CatalogComputedMetricDto> resp = await PostAsJson<CatalogComputedMetricDto, CatalogItem>(session,
            restAdapter.apiUrls.GetDataCatalogComputedMetricUpsert().AddQueryParams(new Dictionary<string, string>
            {
                { "fdmReplicaBlobId", computedMetricFdmReplicaBlobId }
            }), protectionOtpToken, catalogItem, new EndpointRequestModel(Guid.NewGuid().ToString("N")), cancellationToken);
        return resp.Success
            ? FSharpResult<CatalogItemComputedMetric, Exception>.NewOk((CatalogItemComputedMetric)resp.Result.ToMdsItemBase())
            : FSharpResult<CatalogItemComputedMetric, Exception>.NewError(resp.FailureException);
    }

    public async Task<FSharpResult<CatalogInputDatasetTicketDto, Exception>> GetLatestCatalogInputDatasetForEtlReplacement(ApiSession session,
        CancellationToken cancellationToken)
    {
        ApiResult<CatalogInputDatasetTicketDto> resp = await GetAsJson<CatalogInputDatasetTicketDto>(session,
            restAdapter.apiUrls.GetDataCatalogIdsListCatalogLatestInputFileForEtlReplacement(),
            protectionOtpToken, new EndpointRequestModel(Guid.NewGuid().ToString("N")),
            cancellationToken);
        // The DTO is returned unchanged, with no model mapping.
        return resp.Success ? FSharpResult<CatalogInputDatasetTicketDto, Exception>.NewOk(resp.Result) : FSharpResult<CatalogInputDatasetTicketDto, Exception>.NewError(resp.FailureException);
    }

    public async Task<FSharpResult<IssueSpaceSettings, Exception>> GetIssueSpaceSettings(ApiSession session, string issueSpaceName, CancellationToken cancellationToken)
    {
        ApiResult<IssueSpaceSettingsDto> resp = await GetAsJson<IssueSpaceSettingsDto>(session,
            restAdapter.apiUrls.GetIssueSpaceSettings().AddQueryParams(new Dictionary<string, string>
            {
                { "issueSpaceName", issueSpaceName }
            }),
            protectionOtpToken, new EndpointRequestModel(Guid.NewGuid().ToString("N")),
            cancellationToken);
        // AllowedResolutions is copied into a new list, so the settings object does not share the
        // response's collection.
        return resp.Success ? FSharpResult<IssueSpaceSettings, Exception>.NewOk(new IssueSpaceSettings(resp.Result.AllowedResolutions.Select(s => s).ToList(), resp.Result.DefaultNewIssueSeverity))
                  : FSharpResult<IssueSpaceSettings, Exception>.NewError(resp.FailureException);
    }

    /// <summary>
    /// Starts device authentication by posting a ticket that holds the installed client info. It
    /// then opens the returned auth URL through navigate, but only when
    /// automaticallyNavigateToAuthUrl is true.
    /// </summary>
    public async Task Authenticate(ApiSession session, bool automaticallyNavigateToAuthUrl,
        Func<string, CancellationToken, Task> navigate, CancellationToken cancellationToken)
    {
        ApiResult<DeviceAuthTicketDto> resp = await PostAsJson<DeviceAuthTicketDto, DeviceAuthTicketDto>(session, restAdapter.apiUrls.GetAuthenticationPrepareForDeviceAuth(),
            protectionOtpToken, new DeviceAuthTicketDto(null, string.Empty, this.InstalledMorphClientInfo()),
            new EndpointRequestModel(Guid.NewGuid().ToString("N")), cancellationToken);
        // The server's error message is embedded in the MorphException that is thrown.
        if (resp.Error is not null) throw new MorphException(MorphExceptionType.GeneralError, $"Could not initiate the device authentication: {resp.Error.Message}");
        if (!automaticallyNavigateToAuthUrl) return;
        await navigate(resp.Result.AuthUrl, cancellationToken);
    }

    /// <summary>
    /// Gathers issues of a board by calling ListIssues repeatedly with 500 per page, passing back
    /// each returned cursor.
    /// </summary>
    public async Task<FSharpResult<List<Issue>, Exception>> ListAllIssues(ApiSession session, string spaceName, Guid boardId, bool includeActive,
        bool includeArchived, bool includeSnoozed, CancellationToken cancellationToken)
    {
        string? nextCursor = null;
        var allIssues = new List<Issue>();
        do
        {
            FSharpResult<IssueListResult, Exception> res = await ListIssues(session, spaceName, boardId,
                includeActive, includeArchived, includeSnoozed, nextCursor, 500, cancellationToken);
            // Any page error aborts the whole listing, and issues gathered from earlier pages are
            // discarded.
            if (res.IsError)
                return FSharpResult<List<Issue>, Exception>.NewError(res.ErrorValue);
            var issueBatch = res.ResultValue.Issues;
            // An empty or null batch, or a batch with no next cursor, ends paging. For example,
            // 1,200 issues arrive as 500, 500 and 200. If the third page carries no cursor, the
            // list of 1,200 is returned.
            if (issueBatch is not null && issueBatch.Any())
            {
                allIssues.AddRange(issueBatch);
                nextCursor = res.ResultValue.NextCursor;
                // continue jumps to the while (true) check, so the loop repeats with the new
                // cursor.
                if (!string.IsNullOrEmpty(nextCursor))
                    continue;
            }
            return FSharpResult<List<Issue>, Exception>.NewOk(allIssues);
        } while (true);
    }

    public async Task<DateTime?> GetStaticDatasetModifiedTimeAsync(ApiSession session, string spaceName, CatalogItem catalogItem,
        CancellationToken cancellationToken)
    {
        // Passes the call straight to the rest adapter. A null result is returned as it comes.
        return await restAdapter.GetStaticDatasetModifiedTime(session, spaceName, protectionOtpToken, catalogItem, cancellationToken);
    }
}
