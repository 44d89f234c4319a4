/*
 * Declares the asynchronous client surface that extends IMorphServerApiClient with calls for
 * licensing, shared connectors, webhook gateways, mutable state, the catalog, computations,
 * metrics and states, endpoints, boards and issues, users, sign-in, shared memory and file
 * uploads. Most members take an ApiSession and a space name and return a Task of FSharpResult
 * whose Error case carries an Exception, so callers inspect the result case to tell success from
 * failure. Listings page in two ways: by start and limit with a tuple flag named isLastPortion, or
 * by a cursor for issues. Streaming, URL, sign-in, auth-provider and shared-memory value members
 * return plain tasks with no Error case. Same-named types from different namespaces are told apart
 * by a using alias or by full qualification.
 */
using System.IO;
using Microsoft.FSharp.Core;
using Morph.CSContracts.ApiServer;
using Morph.CSContracts.Boards;
using Morph.CSContracts.Boards.Issues;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Commands;
using Morph.CSContracts.Computations;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.MutableStates;
using Morph.CSContracts.Network;
using Morph.CSContracts.Parameters;
using Morph.DataDrivers.ExtendedMorphSdk.Dto;
using Morph.DataDrivers.ExtendedMorphSdk.Model;
using Morph.DataDrivers.Hibc;
using Morph.DataDrivers.RepositoryProviders.Model;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Model;
using Morph.Server.Sdk.Model.InternalModels;
using SharedConnector = Morph.DataDrivers.RepositoryProviders.Model.SharedConnector;

namespace Morph.DataDrivers.ExtendedMorphSdk
{
    /// <summary>
    /// Inherits every IMorphServerApiClient member, so an implementation must supply those as well
    /// as the ones declared here.
    /// </summary>
    public interface IExtendedMorphServerApiClient : IMorphServerApiClient
    {
        /// <summary>
        /// Takes no ApiSession or space name, so it can be called without a signed-in session;
        /// unlike most members here, its task has no FSharpResult Error case.
        /// </summary>
        Task<AuthProvidersList> GetAuthProvidersList(CancellationToken cancellationToken);

        /// <summary>
        /// Shares its request type, ObtainLicenseRequest, with PreviewLicenseAsync; only the
        /// response type differs between the two, and neither takes a session.
        /// </summary>
        Task<FSharpResult<ObtainLicenseResponse, Exception>> ObtainLicenseAsync(
            ObtainLicenseRequest obtainLicenseRequest, CancellationToken cancellationToken);

        Task<FSharpResult<PreviewLicenseResponse, Exception>> PreviewLicenseAsync(
            ObtainLicenseRequest obtainLicenseRequest, CancellationToken cancellationToken);

        /// <summary>
        /// The shared-connector calls scope each record to a space name and identify it by a Guid
        /// recordId on update and delete.
        /// </summary>
        Task<FSharpResult<SharedConnectorsGetListResponse, Exception>> SharedConnectorsGetListAsync(ApiSession session,
            string spaceName,
            CancellationToken cancellationToken);

        Task<FSharpResult<SharedConnector, Exception>> SharedConnectorCreateAsync(ApiSession session, string spaceName,
            SharedConnectorCreateRequest request, CancellationToken cancellationToken);

        Task<FSharpResult<SharedConnector, Exception>> SharedConnectorUpdateAsync(ApiSession session, string spaceName,
            Guid recordId, SharedConnectorUpdateRequest request, CancellationToken cancellationToken);

        /// <summary>
        /// Delete and ChangeWritePassword return an int in the Ok case, whereas validation returns
        /// a bool and create and update return the SharedConnector record.
        /// </summary>
        Task<FSharpResult<int, Exception>> SharedConnectorDeleteAsync(ApiSession session, string spaceName,
            Guid recordId, SharedConnectorDeleteRequest request, CancellationToken cancellationToken);

        Task<FSharpResult<bool, Exception>> SharedConnectorsValidateWritePasswordAsync(ApiSession session, string spaceName,
            SharedConnectorValidateWritePasswordRequest request, CancellationToken cancellationToken);

        Task<FSharpResult<int, Exception>> SharedConnectorsChangeWritePasswordAsync(ApiSession session, string spaceName,
            SharedConnectorChangeWritePasswordRequest request, CancellationToken cancellationToken);

        /// <summary>
        /// The V6 members sit beside the unversioned ones with their own request and response
        /// types, so code built on SharedConnector does not accept a SharedConnectorV6 without a
        /// conversion.
        /// </summary>
        Task<FSharpResult<SharedConnectorsGetListV6Response, Exception>> SharedConnectorsGetListV6Async(ApiSession session,
            string spaceName,
            CancellationToken cancellationToken);

        Task<FSharpResult<SharedConnectorV6, Exception>> SharedConnectorUpdateV6Async(ApiSession session, string spaceName,
            Guid recordId, SharedConnectorUpdateRequestV6 request, CancellationToken cancellationToken);

        Task<FSharpResult<SharedConnectorV6, Exception>> SharedConnectorCreateV6Async(ApiSession session, string spaceName,
            SharedConnectorCreateRequestV6 request, CancellationToken cancellationToken);

        Task<FSharpResult<int, Exception>> SharedConnectorDeleteV6Async(ApiSession session, string spaceName,
            Guid recordId, SharedConnectorDeleteRequestV6 request, CancellationToken cancellationToken);
        
        /// <summary>
        /// Unlike most members, the gateway calls take a GatewayEndpointLink instead of an
        /// ApiSession and space name. They use FSContracts types, written out in full.
        /// </summary>
        Task<FSharpResult<Morph.FSContracts.WebHookGetMessagesResponse, Exception>> GatewayGetMessagesAsync(
            Morph.FSContracts.WebHookGetMessagesRequest getMessagesRequest,
            Morph.FSContracts.GatewayEndpointLink gatewayEndpointLink,
            CancellationToken cancellationToken);
        
        /// <summary>
        /// The acknowledge request is separate from GatewayGetMessagesAsync; a caller that reads
        /// messages has to make this call to acknowledge them.
        /// </summary>
        Task<FSharpResult<Morph.FSContracts.AcknowledgeMessagesResult, Exception>> GatewayAcknowledgeMessagesAsync(
            Morph.FSContracts.WebHookAcknowledgeMessagesRequest acknowledgeMessagesRequest,
            Morph.FSContracts.GatewayEndpointLink gatewayEndpointLink,
            CancellationToken cancellationToken);

        /// <summary>
        /// Pages by start and limit. Each entry pairs a MutableStateCompositeKey with its
        /// MutableState, and the isLastPortion flag comes back next to the list. Results are
        /// filtered by connector, typeId and dynamicIdPrefix.
        /// </summary>
        Task<FSharpResult<(List<Tuple<MutableStateCompositeKey, MutableState>> states, bool isLastPortion), Exception>> MutableStateGetListAsync(
            ApiSession session, string spaceName, Guid connectorId, string typeId, string dynamicIdPrefix, int start,
            int limit, CancellationToken cancellationToken); 

        Task<FSharpResult<MutableState, Exception>> MutableStateGet(
            ApiSession session, string spaceName, MutableStateCompositeKey key, CancellationToken cancellationToken);
        
        /// <summary>
        /// The connector id and dynamic id are passed apart from the state object. UpdateStrategy
        /// and OverwriteBehavior are resolved through the using directives, which is not the fully
        /// qualified shared-memory OverwriteBehavior further down.
        /// </summary>
        Task<FSharpResult<MutableState, Exception>> MutableStateSet(
            ApiSession session, string spaceName, MutableState state, Guid connectorId, string dynamicId,
            UpdateStrategy updateStrategy, OverwriteBehavior overwriteBehavior, CancellationToken cancellationToken);
        
        /// <summary>
        /// Deletes by connector id and returns a long count. MutableStateDelete below removes a
        /// single composite key instead and has a softDelete switch.
        /// </summary>
        Task<FSharpResult<long, Exception>> MutableStatesDelete(
            ApiSession session, string spaceName, Guid connectorId, CancellationToken cancellationToken);
        
        Task<FSharpResult<long, Exception>> MutableStateDelete(
            ApiSession session, string spaceName, MutableStateCompositeKey key, bool softDelete,
            CancellationToken cancellationToken);
        
        /// <summary>
        /// Takes the same connector id as MutableStatesDelete and returns a single
        /// MutableStateSnapshot, not a paged list.
        /// </summary>
        Task<FSharpResult<MutableStateSnapshot, Exception>> MutableStateGetSnapshot(
            ApiSession session, string spaceName, Guid connectorId, CancellationToken cancellationToken);
        
        Task<FSharpResult<ParameterBase[], Exception>> CatalogGetProjectParametersAsync(
            ApiSession session, string spaceName, string projectPath, CancellationToken cancellationToken);
        
        /// <summary>
        /// Looks the entity up by path. The Guid overload of CatalogGetEntity lets the caller pick
        /// metadata, related items, commands and modules with separate flags.
        /// </summary>
        Task<FSharpResult<CatalogItemBase, Exception>> CatalogGetEntityWithMetadata(
            ApiSession session, string spaceName, string path, CancellationToken cancellationToken);
        
        /// <summary>
        /// Replaces the commands of one item, identified by Guid, with the given array and returns
        /// the item as a CatalogItemBase.
        /// </summary>
        Task<FSharpResult<CatalogItemBase, Exception>> CatalogSetItemCommands(
            ApiSession session, string spaceName, Guid itemId, CatalogItemCommandBase[] commands,
            CancellationToken cancellationToken);
        
        Task<FSharpResult<CatalogItemBase, Exception>> CatalogGetEntity(
            ApiSession session, string spaceName, Guid id,
            bool includeMetadata, bool includeRelatedItems,
            bool includeCommands, bool includeModules, CancellationToken cancellationToken);
        
        /// <summary>
        /// Overload by path with no include flags. Overload resolution depends on whether the third
        /// argument is a Guid or a string.
        /// </summary>
        Task<FSharpResult<CatalogItemBase, Exception>> CatalogGetEntity(ApiSession session, string spaceName, string path,
            CancellationToken cancellationToken);
        
        /// <summary>
        /// parentDirectoryId and the cancellation token are optional. When a caller omits them,
        /// null and default are passed.
        /// </summary>
        Task<FSharpResult<CatalogItem, Exception>> CatalogCreateItem(
            ApiSession session, string spaceName, CatalogItem item, Guid? parentDirectoryId = null, CancellationToken cancellationToken = default);
        
        Task<FSharpResult<CatalogItem, Exception>> CatalogUpdateItem(
            ApiSession session, string spaceName, CatalogItem item, CancellationToken cancellationToken = default);
        
        /// <summary>
        /// If omitted, newParentFolder defaults to null and the conflict mode defaults to
        /// OnConflict.Fail, the same default CatalogRenameItem uses.
        /// </summary>
        Task<FSharpResult<CatalogItem, Exception>> CatalogMoveItem(
            ApiSession session, string spaceName, CatalogItem item, CatalogDirectory? newParentFolder = null,
            ExtendedMorphServerApiClient.OnConflict ifExists = ExtendedMorphServerApiClient.OnConflict.Fail,
            CancellationToken cancellationToken = default);
        
        Task<FSharpResult<CatalogDirectory, Exception>> CatalogCreateDirectory(
            ApiSession session, string spaceName, string directoryName, Guid? parentDirectoryId = null, CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Moves a directory given as a CatalogDirectory object, while CatalogRenameDirectory takes
        /// only its Guid and the desired name.
        /// </summary>
        Task<FSharpResult<CatalogDirectory, Exception>> CatalogMoveDirectory(
            ApiSession session, string spaceName, CatalogDirectory directory, CatalogDirectory? targetDirectory = null, CancellationToken cancellationToken = default);
        
        Task<FSharpResult<CatalogDirectory, Exception>> CatalogRenameDirectory(ApiSession session,
            string spaceName, Guid directoryId, string desiredName, CancellationToken cancellationToken = default);
        
        Task<FSharpResult<CatalogItem, Exception>> CatalogRenameItem(
            ApiSession session, string spaceName, Guid itemId, string desiredName, ExtendedMorphServerApiClient.OnConflict ifExists = ExtendedMorphServerApiClient.OnConflict.Fail, CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Items and directories are deleted through separate members. Each takes a Guid and
        /// returns a bool in the Ok case.
        /// </summary>
        Task<FSharpResult<bool, Exception>> CatalogDeleteItem(ApiSession apiSession, string spaceName,
            Guid id,
            CancellationToken cancellationToken);
        
        Task<FSharpResult<bool, Exception>> CatalogDeleteDirectory(ApiSession apiSession, string spaceName,
            Guid id,
            CancellationToken cancellationToken);

        /// <summary>
        /// A null parentId is allowed by the signature. The page is bounded by start and limit, and
        /// the isLastPortion flag returns beside the items.
        /// </summary>
        Task<FSharpResult<(List<CatalogItemBase> items, bool isLastPortion), Exception>>
            CatalogListRecordsAsync(
                ApiSession session, string spaceName, Guid? parentId,
                bool includeMetricValues, int start, int limit, CancellationToken cancellationToken);
        
        /// <summary>
        /// Filtering is passed in a SearchOptions value nested in ExtendedMorphServerApiClient;
        /// paging uses start, limit and isLastPortion, as in CatalogListRecordsAsync.
        /// </summary>
        Task<FSharpResult<(List<CatalogSearchResult> results, bool isLastPortion), Exception>>
            CatalogSearchRecordsAsync(
                ApiSession session, string spaceName, ExtendedMorphServerApiClient.SearchOptions searchOptions,
                int start, int limit, CancellationToken cancellationToken);
        
        /// <summary>
        /// Identifies the result by a string id and returns ServerStreamingData directly, so there
        /// is no Error case for the caller to check.
        /// </summary>
        Task<ServerStreamingData> CatalogOpenResultStreamingAsync(ApiSession session, string spaceName, string resultId,
            CancellationToken cancellationToken);
        
        Task<StaticDatasetStreamingData> CatalogOpenStaticDatasetStreamingAsync(ApiSession session, string spaceName, 
                CatalogItem catalogItem, CancellationToken cancellationToken);
        
        /// <summary>
        /// The next three calls all produce a CatalogInputDatasetTicketDto, from an uploaded stream
        /// with a file name, from a space file path, or from a result id with a filter string.
        /// </summary>
        Task<FSharpResult<CatalogInputDatasetTicketDto, Exception>> UploadCatalogInputDatasetAsync(
            ApiSession session,
            string spaceName,
            Stream datasetStream,
            string filename,
            CancellationToken cancellationToken);
        
        Task<FSharpResult<CatalogInputDatasetTicketDto, Exception>> CreateCatalogInputDatasetFromSpaceFileAsync(
            ApiSession session,
            string spaceName,
            string path,
            CancellationToken cancellationToken);
        
        /// <summary>
        /// The filter is passed as an opaque string. The name says Base64, so the caller must
        /// supply it already in that encoding.
        /// </summary>
        Task<FSharpResult<CatalogInputDatasetTicketDto, Exception>> CreateCatalogInputDatasetFromResultAsync(
            ApiSession session,
            string spaceName,
            string resultId,
            string filterBase64,
            CancellationToken cancellationToken);
        
        /// <summary>
        /// The cancellation token comes before the optional includeUploadParameters because
        /// optional parameters must come last. A caller that wants upload parameters has to pass
        /// the token positionally first.
        /// </summary>
        Task<FSharpResult<ParameterBase[], Exception>> CatalogGetEntityParametersAsync(
            ApiSession session, string spaceName,
            Guid entityId, CancellationToken cancellationToken,
            bool includeUploadParameters = false);

        Task<FSharpResult<CatalogEvaluateAssetResponse, Exception>> CatalogEvaluateAssetAsync(
            ApiSession session,
            string spaceName,
            CatalogEvaluateAssetRequest request,
            CancellationToken cancellationToken);

        /// <summary>
        /// Static-file downloads take a CatalogItem and computed-file downloads take a
        /// ComputationItem. Both return ServerStreamingData with no FSharpResult wrapper.
        /// </summary>
        Task<ServerStreamingData> CatalogOpenStaticFileDownloadStreamingAsync(
            ApiSession session,
            string spaceName,
            CatalogItem catalogItem,
            CancellationToken cancellationToken);
        
        Task<ServerStreamingData> CatalogOpenComputedFileDownloadStreamingAsync(
            ApiSession session,
            string spaceName,
            ComputationItem computation,
            CancellationToken cancellationToken);
        
        /// <summary>
        /// Neither URL member takes a session or space name; each works from the item or
        /// computation object alone and returns a plain string task.
        /// </summary>
        Task<string> CatalogGetStaticUrlAsync(CatalogItem catalogItem, CancellationToken cancellationToken);
        
        Task<string> CatalogGetComputedUrlAsync(ComputationItem computation, CancellationToken cancellationToken);
        
        /// <summary>
        /// Starts a whole catalog entity. StartCatalogCommandAsync also takes a commandId, and both
        /// return the started ComputationItem.
        /// </summary>
        Task<FSharpResult<ComputationItem, Exception>> StartCatalogItemAsync(
            ApiSession session, 
            string spaceName,
            Guid catalogEntityId,
            ComputationStartOptions options,
            CancellationToken cancellationToken);
        
        Task<FSharpResult<ComputationItem, Exception>> StartCatalogCommandAsync(
            ApiSession session, 
            string spaceName,
            Guid catalogEntityId,
            Guid commandId, 
            ComputationStartOptions options,
            CancellationToken cancellationToken);

        /// <summary>
        /// Computation ids are strings here, while catalog entities use Guids. includeExtendedInfo
        /// controls how much of the ComputationItem is filled.
        /// </summary>
        Task<FSharpResult<ComputationItem, Exception>> GetComputationAsync(
            ApiSession session, string spaceName,
            string computationId, bool includeExtendedInfo,
            CancellationToken cancellationToken);
        
        Task<FSharpResult<ComputationItem[], Exception>> GetMyComputationsAsync(
            ApiSession session, string spaceName,
            bool getExtendedInfo,
            CancellationToken cancellationToken);
        
        /// <summary>
        /// Takes the same string computation id as GetComputationAsync and returns a bool in the Ok
        /// case.
        /// </summary>
        Task<FSharpResult<bool, Exception>> DismissComputationAsync(ApiSession session, string spaceName,
            string computationId, CancellationToken cancellationToken);

        Task<FSharpResult<CatalogItemComputedMetric, Exception>> MetricGetValue(
            ApiSession session, string spaceName,
            Guid catalogItemId, CancellationToken cancellationToken);
        
        Task<FSharpResult<CatalogItemComputedMetric, Exception>> MetricPreviewItem(
            ApiSession session, string spaceName,
            CatalogItem itemTemplate, CancellationToken cancellationToken);
        
        /// <summary>
        /// The value is a nullable decimal in both Set and Increment, so the signature lets null
        /// through. What null means is left to the implementation.
        /// </summary>
        Task<FSharpResult<CatalogItemComputedMetric, Exception>> MetricSetValue(
            ApiSession session, string spaceName,
            Guid id, decimal? value, CancellationToken cancellationToken);
        
        /// <summary>
        /// Shares its parameters with MetricSetValue. The only difference is the operation, and
        /// both return the recomputed CatalogItemComputedMetric.
        /// </summary>
        Task<FSharpResult<CatalogItemComputedMetric, Exception>> MetricIncrementValue(
            ApiSession session, string spaceName,
            Guid id, decimal? value, CancellationToken cancellationToken);
        
        Task<FSharpResult<CatalogItemComputedState, Exception>> StateGetValue(
            ApiSession session, string spaceName,
            Guid catalogItemId, CancellationToken cancellationToken);
        
        Task<FSharpResult<CatalogItemComputedState, Exception>> StatePreviewItem(
            ApiSession session, string spaceName,
            CatalogItem itemTemplate, CancellationToken cancellationToken);
        
        /// <summary>
        /// States carry string values, where metrics carry decimals. StateGetMeanings returns the
        /// read-only list of CatalogStateMeaning for the space.
        /// </summary>
        Task<FSharpResult<CatalogItemComputedState, Exception>> StateSetValue(
            ApiSession session, string spaceName,
            Guid id, string value, CancellationToken cancellationToken);
        
        Task<FSharpResult<IReadOnlyList<CatalogStateMeaning>, Exception>> StateGetMeanings(
            ApiSession session, string spaceName,
            CancellationToken cancellationToken);
        
        /// <summary>
        /// Writes rows through the caller-supplied PushStreamCallback instead of a Stream argument.
        /// Encryption mode and password, column names and a DatasetAppendMode go along with it, and
        /// the Ok case yields a string array.
        /// </summary>
        Task<FSharpResult<string[], Exception>> DatasetAppendAsync(
            ApiSession session, 
            string spaceName,
            string serverFolder,
            string datasetFilename,
            DatasetEncryptionMode encryptionMode,
            string encryptionPassword,
            string[] columnNames,
            Morph.CSContracts.DatasetAppendMode appendMode,
            PushStreamCallback pushStreamCallback,
            CancellationToken cancellationToken);
        
        /// <summary>
        /// Returns device management configuration for the space.
        /// </summary>
        Task<FSharpResult<DeviceManagementConfiguration, Exception>> GetDeviceManagementConfiguration(
            ApiSession session, string spaceName, CancellationToken cancellationToken);

        /// <summary>
        /// Endpoints are addressed by string ids here, in contrast to the Guid ids used by boards
        /// and catalog items.
        /// </summary>
        Task<FSharpResult<Endpoint[], Exception>> GetEndpointsListAsync(
            ApiSession session,
            string spaceName,
            CancellationToken cancellationToken);

        /// <summary>
        /// Uses the CSContracts EndpointSampleType, written out in full, to pick which samples of
        /// the endpoint to return.
        /// </summary>
        Task<FSharpResult<EndpointSample[], Exception>> GetEndpointSamplesAsync(
            ApiSession session,
            string spaceName,
            string endpointId,
            Morph.CSContracts.EndpointSampleType sampleType,
            CancellationToken cancellationToken);

        /// <summary>
        /// The endpoint is created from a name, a URL path, a project path and an array of
        /// EndpointMethodDto, and the created Endpoint comes back in the Ok case.
        /// </summary>
        Task<FSharpResult<Endpoint, Exception>> CreateEndpointAsync(
            ApiSession session,
            string spaceName,
            string endpointName,
            string urlPath,
            string projectPath,
            EndpointMethodDto[] methods,
            CancellationToken cancellationToken);

        Task<FSharpResult<bool, Exception>> DeleteEndpointAsync(
            ApiSession session,
            string spaceName,
            string endpointId,
            CancellationToken cancellationToken);
        
        /// <summary>
        /// Overloaded by Guid id and by string name; the argument type picks the lookup.
        /// </summary>
        Task<FSharpResult<Board, Exception>> BoardsGetItem(
            ApiSession session, string spaceName,
            Guid id, CancellationToken cancellationToken);
        
        Task<FSharpResult<Board, Exception>> BoardsGetItem(
            ApiSession session, string spaceName,
            string name, CancellationToken cancellationToken);
        
        /// <summary>
        /// Takes no input beyond the session and space and returns a string in the Ok case.
        /// </summary>
        Task<FSharpResult<string, Exception>> BoardsGetFreeCode(
            ApiSession session, string spaceName, CancellationToken cancellationToken);
        
        Task<FSharpResult<Board, Exception>> BoardsCreateItem(
            ApiSession session, string spaceName, Board item,
            CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Create and update both take a whole Board and return the Board from the result; the
        /// cancellation token is optional in both.
        /// </summary>
        Task<FSharpResult<Board, Exception>> BoardsUpdateItem(
            ApiSession session, string spaceName, Board item,
            CancellationToken cancellationToken = default);
        
        Task<FSharpResult<bool, Exception>> BoardsDeleteItem(
            ApiSession session,
            string spaceName,
            Guid id,
            CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Pages boards by start and limit, with the isLastPortion flag beside the items, the same
        /// shape as the catalog and mutable-state listings.
        /// </summary>
        Task<FSharpResult<(List<BoardListItem> items, bool isLastPortion), Exception>> BoardsList(
            ApiSession session, string spaceName, int start, int limit,
            CancellationToken cancellationToken);
        
        /// <summary>
        /// Chart streams are addressed by board Guid, section Guid and chart name, while section
        /// datasets need only the board and section Guids.
        /// </summary>
        Task<ServerStreamingData> BoardsOpenChartStreamingAsync(ApiSession apiSession, string spaceName,
            Guid boardId, Guid sectionId, string chartName, CancellationToken cancellationToken);
        
        Task<ServerStreamingData> BoardsOpenSectionDatasetStreamingAsync(ApiSession session, string spaceName,
            Guid boardId, Guid sectionId, CancellationToken cancellationToken);

        /// <summary>
        /// Returns an AnalysisView for a catalog item by Guid; the Dset variant addresses its
        /// source by a path string instead.
        /// </summary>
        Task<FSharpResult<AnalysisView, Exception>> BoardsGetAnalysisViewForCatalogItem(
            ApiSession session,
            string spaceName,
            Guid itemId,
            CancellationToken cancellationToken);

        Task<FSharpResult<AnalysisView, Exception>> BoardsGetAnalysisViewForDset(
            ApiSession session,
            string spaceName,
            string dsetPath,
            CancellationToken cancellationToken);

        /// <summary>
        /// Unlike the start-and-limit listings, issues page by a cursor string. It defaults to
        /// null, as does the limit of 50, and the three include flags choose active, archived and
        /// snoozed issues.
        /// </summary>
        Task<FSharpResult<IssueListResult, Exception>> ListIssues(
            ApiSession session, string spaceName, Guid boardId,
            bool includeActive, bool includeArchived, bool includeSnoozed,
            string? cursor = null, int limit = 50,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Takes the same filters as ListIssues but no cursor or limit, and returns one List of
        /// Issue rather than an IssueListResult page.
        /// </summary>
        Task<FSharpResult<List<Issue>, Exception>> ListAllIssues(
            ApiSession session, string spaceName, Guid boardId,
            bool includeActive, bool includeArchived, bool includeSnoozed,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Issues are addressed by slug here and in SetIssueSystemState, but by Guid in
        /// ForwardIssue and Debug_DeleteIssue.
        /// </summary>
        Task<FSharpResult<Issue, Exception>> GetIssueBySlug(
            ApiSession session, string spaceName, string slug,
            CancellationToken cancellationToken);

        Task<FSharpResult<Issue, Exception>> CreateIssue(
            ApiSession session, string spaceName,
            CreateIssueRequest request,
            CancellationToken cancellationToken);

        Task<FSharpResult<Issue, Exception>> UpdateIssue(
            ApiSession session, string spaceName,
            UpdateIssueRequest request,
            CancellationToken cancellationToken);

        /// <summary>
        /// Moves the issue named by its slug to the given IssueSystemState and returns the updated
        /// Issue.
        /// </summary>
        Task<FSharpResult<Issue, Exception>> SetIssueSystemState(
            ApiSession session, string spaceName,
            string issueSlug, IssueSystemState targetState,
            CancellationToken cancellationToken);

        Task<FSharpResult<IssueSpaceSettings, Exception>> GetIssueSettings(
            ApiSession session, string spaceName,
            CancellationToken cancellationToken);

        /// <summary>
        /// Takes a whole IssueSpaceSettings object for the space and returns the stored settings,
        /// matching what GetIssueSettings returns.
        /// </summary>
        Task<FSharpResult<IssueSpaceSettings, Exception>> SetIssueSettings(
            ApiSession session, string spaceName,
            IssueSpaceSettings settings,
            CancellationToken cancellationToken);

        /// <summary>
        /// Returns a List of Issue, not a single Issue, for one forwarded issue Guid and target
        /// board Guid.
        /// </summary>
        Task<FSharpResult<List<Issue>, Exception>> ForwardIssue(
            ApiSession session, string spaceName,
            Guid issueId, Guid targetBoardId,
            CancellationToken cancellationToken);

        Task<FSharpResult<bool, Exception>> Debug_DeleteIssue(
            ApiSession session, string spaceName,
            Guid issueId, CancellationToken cancellationToken);

        /// <summary>
        /// Searches Morph Server users by a free-text <paramref name="query"/>.
        /// </summary>
        Task<FSharpResult<DiscoveredServerUser[], Exception>> SearchUsers(
            ApiSession session,
            string query,
            CancellationToken cancellationToken);

        /// <summary>
        /// Resolves a single Morph Server user by their id.
        /// </summary>
        Task<FSharpResult<DiscoveredServerUser, Exception>> LookupUser(
            ApiSession session,
            string userId,
            CancellationToken cancellationToken);

        /// <summary>
        /// Runs the interactive browser sign-in flow.
        /// </summary>
        /// <param name="idPId">Identity-provider handle.</param>
        /// <param name="keepSignedOn">Whether the session should stay signed on.</param>
        /// <param name="openBrowser">
        /// Delegate that opens the system browser to the given URL.
        /// </param>
        /// <param name="cancellationToken"></param>
        /// <returns>The new Morph Server session.</returns>
        Task<ApiSession> SignInInteractive(
            string idPId,
            bool keepSignedOn,
            Func<string, CancellationToken, Task> openBrowser,
            CancellationToken cancellationToken);

        /// <summary>
        /// Separate from GetAuthProvidersList at the top: this one returns an AuthProviderDto
        /// array, and neither takes a session.
        /// </summary>
        Task<AuthProviderDto[]> GetAuthProvidersAsync(
            CancellationToken cancellationToken);
        
        /// <summary>
        /// Adds a decimal to the value under the key. MissingKeyBehavior covers an absent key, and
        /// the Ok case is an FSContracts Cell.
        /// </summary>
        Task<FSharpResult<Morph.FSContracts.Cell, Exception>> SharedMemoryIncrement(
            ApiSession session, string spaceName,
            string key, decimal value, MissingKeyBehavior missingKeyBehavior, CancellationToken cancellationToken);

        /// <summary>
        /// Reads many keys at once. The CSContracts key-not-found option sets how absent keys are
        /// treated, and the result is a List of SharedMemoryListRecord in an FSharpResult.
        /// </summary>
        Task<FSharpResult<List<SharedMemoryListRecord>, Exception>> SharedMemoryRecallList(
            ApiSession session, string spaceName, string[] keys, Morph.CSContracts.SharedMemoryRecallKeyNotFoundOption keyNotFoundOption, 
            CancellationToken cancellationToken);

        /// <summary>
        /// Sets a key of the space's shared memory and returns the value kept. These four throw what the server
        /// answers (a missing key: not found; a key there under FailIfKeyExists: already exists).
        /// </summary>
        Task<Morph.Server.Sdk.Model.SharedMemory.SharedMemoryValue> SharedMemoryRemember(
            ApiSession session, string spaceName, string key, Morph.Server.Sdk.Model.SharedMemory.SharedMemoryValue value,
            Morph.Server.Sdk.Model.SharedMemory.OverwriteBehavior overwriteBehavior, CancellationToken cancellationToken);

        /// <summary>
        /// Unlike the two FSharpResult shared-memory members above, this one and the three around
        /// it return plain tasks. Their value and OverwriteBehavior types are written in full from
        /// the SDK's SharedMemory namespace.
        /// </summary>
        Task<Morph.Server.Sdk.Model.SharedMemory.SharedMemoryValue> SharedMemoryRecall(
            ApiSession session, string spaceName, string key, CancellationToken cancellationToken);

        /// <summary>How many values were removed (0: the key was not there).</summary>
        Task<int> SharedMemoryForget(ApiSession session, string spaceName, string key, CancellationToken cancellationToken);

        /// <summary>A page (offset, limit up to 100) of the values whose keys start with the prefix.</summary>
        Task<Morph.Server.Sdk.Model.SharedMemory.SharedMemoryListResponse> SharedMemoryList(
            ApiSession session, string spaceName, string keyPrefix, int offset, int limit, CancellationToken cancellationToken);

        /// <summary>
        /// Creates an upload context for an UploadConsumerDefinition. FileUploadAddFileAsync takes
        /// a string contextId and slotId, pairing each added file with a context made here.
        /// </summary>
        Task<FSharpResult<FileUploadContext, Exception>> FileUploadCreateContextAsync(
            ApiSession session,
            string spaceName,
            UploadConsumerDefinition consumer,
            CancellationToken cancellationToken);

        /// <summary>
        /// Adds one Stream under the given file name to a context slot and returns the UploadedFile
        /// in the Ok case.
        /// </summary>
        Task<FSharpResult<UploadedFile, Exception>> FileUploadAddFileAsync(
            ApiSession session,
            string spaceName,
            string contextId,
            string slotId,
            Stream fileStream,
            string filename,
            CancellationToken cancellationToken);
    }
}
