using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.ApiServer;
using Morph.CSContracts.Boards;
using Morph.CSContracts.Boards.Issues;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Commands;
using Morph.CSContracts.Computations;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.MutableStates;
using Morph.CSContracts.Network;
using Morph.CSContracts.Parameters;
using Morph.DataDrivers.ExtendedMorphSdk.Dto;
using Morph.DataDrivers.ExtendedMorphSdk.Model;
using Morph.DataDrivers.RepositoryProviders.Model;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Model;
using Morph.Server.Sdk.Model.InternalModels;

namespace Morph.DataDrivers.ExtendedMorphSdk
{
	/// <summary>
	/// The session-bound calls of the extended client: each sends one request through the REST
	/// adapter and maps the server's DTO to the client model. A failed request comes back as the
	/// Error case, never thrown (cancellation excepted, see WrappedWithSession).
	/// </summary>
	public sealed partial class ExtendedMorphServerApiClient
	{
		// How long the server keeps a mutable state locked for the caller of a read or write.
		private static readonly TimeSpan MutableStateLockTime = TimeSpan.Zero;

		private static async Task<FSharpResult<TResult, Exception>> ToResult<TDto, TResult>(Task<ApiResult<TDto>> call, Func<TDto, TResult> map)
		{
			ApiResult<TDto> result = await call.ConfigureAwait(false);
			return result.IsSucceed
				? FSharpResult<TResult, Exception>.NewOk(map(result.Data))
				: FSharpResult<TResult, Exception>.NewError(result.Error);
		}

		private Task<FSharpResult<TResult, Exception>> Call<TDto, TResult>(ApiSession session, Func<ApiSession, CancellationToken, Task<ApiResult<TDto>>> call, Func<TDto, TResult> map, CancellationToken cancellationToken)
		{
			if (session == null)
			{
				throw new ArgumentNullException(nameof(session));
			}
			return WrappedWithSession((ApiSession s, CancellationToken t) => ToResult(call(s, t), map), cancellationToken, OperationType.ShortOperation, session);
		}

		// Shared connectors

		public Task<FSharpResult<SharedConnectorsGetListResponse, Exception>> SharedConnectorsGetListAsync(ApiSession session, string spaceName, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.GetSharedConnectors(s, spaceName, protectionOtpToken, t), SharedConnectorMapper.ToSharedConnectorList, cancellationToken);

		public Task<FSharpResult<SharedConnector, Exception>> SharedConnectorCreateAsync(ApiSession session, string spaceName, SharedConnectorCreateRequest request, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.CreateSharedConnector(s, spaceName, protectionOtpToken, SharedConnectorMapper.ToCreateRequestDto(request), t), SharedConnectorMapper.ToSharedConnector, cancellationToken);

		public Task<FSharpResult<SharedConnector, Exception>> SharedConnectorUpdateAsync(ApiSession session, string spaceName, Guid recordId, SharedConnectorUpdateRequest request, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.UpdateSharedConnector(s, spaceName, protectionOtpToken, recordId, SharedConnectorMapper.ToUpdateRequestDto(request), t), SharedConnectorMapper.ToSharedConnector, cancellationToken);

		/// <summary>The server answers with no content; success carries 1, the one record deleted.</summary>
		public Task<FSharpResult<int, Exception>> SharedConnectorDeleteAsync(ApiSession session, string spaceName, Guid recordId, SharedConnectorDeleteRequest request, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.DeleteSharedConnector(s, spaceName, protectionOtpToken, recordId, SharedConnectorMapper.ToDeleteRequestDto(request), t), _ => 1, cancellationToken);

		public Task<FSharpResult<bool, Exception>> SharedConnectorsValidateWritePasswordAsync(ApiSession session, string spaceName, SharedConnectorValidateWritePasswordRequest request, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.ValidateSharedConnectorPassword(s, spaceName, protectionOtpToken, SharedConnectorMapper.ToValidatePasswordRequestDto(request), t), dto => dto.IsOk, cancellationToken);

		/// <summary>The server answers with no content; success carries 1.</summary>
		public Task<FSharpResult<int, Exception>> SharedConnectorsChangeWritePasswordAsync(ApiSession session, string spaceName, SharedConnectorChangeWritePasswordRequest request, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.ChangeSharedConnectorWritePassword(s, spaceName, protectionOtpToken, SharedConnectorMapper.ToChangeWritePasswordRequestDto(request), t), _ => 1, cancellationToken);

		public Task<FSharpResult<SharedConnectorsGetListV6Response, Exception>> SharedConnectorsGetListV6Async(ApiSession session, string spaceName, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.GetSharedConnectorsV6(s, spaceName, protectionOtpToken, t), SharedConnectorV6Mapper.ToResponseModel, cancellationToken);

		public Task<FSharpResult<SharedConnectorV6, Exception>> SharedConnectorUpdateV6Async(ApiSession session, string spaceName, Guid recordId, SharedConnectorUpdateRequestV6 request, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.UpdateSharedConnectorV6(s, spaceName, protectionOtpToken, recordId, SharedConnectorV6Mapper.ToUpdateRequestDto(request), t), SharedConnectorV6Mapper.ToConnectorModel, cancellationToken);

		public Task<FSharpResult<SharedConnectorV6, Exception>> SharedConnectorCreateV6Async(ApiSession session, string spaceName, SharedConnectorCreateRequestV6 request, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.CreateSharedConnectorV6(s, spaceName, protectionOtpToken, SharedConnectorV6Mapper.ToCreateRequestDto(request), t), SharedConnectorV6Mapper.ToConnectorModel, cancellationToken);

		/// <summary>The server answers with no content; success carries 1, the one record deleted.</summary>
		public Task<FSharpResult<int, Exception>> SharedConnectorDeleteV6Async(ApiSession session, string spaceName, Guid recordId, SharedConnectorDeleteRequestV6 request, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.DeleteSharedConnectorV6(s, spaceName, protectionOtpToken, recordId, SharedConnectorV6Mapper.ToDeleteRequestDto(request), t), _ => 1, cancellationToken);

		// Mutable states

		public Task<FSharpResult<(List<Tuple<MutableStateCompositeKey, MutableState>> states, bool isLastPortion), Exception>> MutableStateGetListAsync(ApiSession session, string spaceName, Guid connectorId, string typeId, string dynamicIdPrefix, int start, int limit, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.ListMutableStateKeys(s, spaceName, protectionOtpToken, new MutableStateCompositeKey(connectorId, typeId, dynamicIdPrefix), start, limit, t),
				dto => (dto.Items.Select(MutableStateMapper.ToStateTuple).ToList(), !dto.HasMore), cancellationToken);

		public Task<FSharpResult<MutableState, Exception>> MutableStateGet(ApiSession session, string spaceName, MutableStateCompositeKey key, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.GetMutableState(s, spaceName, protectionOtpToken, MutableStateLockTime, key, t), MutableStateMapper.ToMutableState, cancellationToken);

		public Task<FSharpResult<MutableState, Exception>> MutableStateSet(ApiSession session, string spaceName, MutableState state, Guid connectorId, string dynamicId, UpdateStrategy updateStrategy, OverwriteBehavior overwriteBehavior, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.SetMutableState(s, spaceName, protectionOtpToken, MutableStateLockTime, MutableStateMapper.ToSetStateDto(state, connectorId, dynamicId, overwriteBehavior, updateStrategy), t), MutableStateMapper.ToMutableState, cancellationToken);

		public Task<FSharpResult<long, Exception>> MutableStatesDelete(ApiSession session, string spaceName, Guid connectorId, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.DeleteConnectorMutableState(s, spaceName, protectionOtpToken, connectorId, t), count => count, cancellationToken);

		public Task<FSharpResult<long, Exception>> MutableStateDelete(ApiSession session, string spaceName, MutableStateCompositeKey key, bool softDelete, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.DeleteMutableStateKey(s, spaceName, protectionOtpToken, key, softDelete, t), count => count, cancellationToken);

		public Task<FSharpResult<MutableStateSnapshot, Exception>> MutableStateGetSnapshot(ApiSession session, string spaceName, Guid connectorId, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.GetMutableStateSnapshot(s, spaceName, protectionOtpToken, connectorId, t), MutableStateMapper.ToSnapshot, cancellationToken);

		// Metrics and states

		public Task<FSharpResult<CatalogItemComputedMetric, Exception>> MetricGetValue(ApiSession session, string spaceName, Guid catalogItemId, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.GetComputedMetric(s, spaceName, protectionOtpToken, catalogItemId, t), CatalogDtoMapper.MapComputedMetric, cancellationToken);

		public Task<FSharpResult<CatalogItemComputedMetric, Exception>> MetricPreviewItem(ApiSession session, string spaceName, CatalogItem itemTemplate, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.CreateComputedMetric(s, spaceName, protectionOtpToken, CatalogDtoMapper.MapCatalogItemToDto(itemTemplate, null), t), CatalogDtoMapper.MapComputedMetric, cancellationToken);

		public Task<FSharpResult<CatalogItemComputedMetric, Exception>> MetricSetValue(ApiSession session, string spaceName, Guid id, decimal? value, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.SetComputedMetric(s, spaceName, protectionOtpToken, id, value, t), CatalogDtoMapper.MapComputedMetric, cancellationToken);

		public Task<FSharpResult<CatalogItemComputedMetric, Exception>> MetricIncrementValue(ApiSession session, string spaceName, Guid id, decimal? value, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.IncrementComputedMetric(s, spaceName, protectionOtpToken, id, value, t), CatalogDtoMapper.MapComputedMetric, cancellationToken);

		public Task<FSharpResult<CatalogItemComputedState, Exception>> StateGetValue(ApiSession session, string spaceName, Guid catalogItemId, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.GetComputedState(s, spaceName, protectionOtpToken, catalogItemId, t), CatalogDtoMapper.MapComputedState, cancellationToken);

		public Task<FSharpResult<CatalogItemComputedState, Exception>> StatePreviewItem(ApiSession session, string spaceName, CatalogItem itemTemplate, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.CreateComputedState(s, spaceName, protectionOtpToken, CatalogDtoMapper.MapCatalogItemToDto(itemTemplate, null), t), CatalogDtoMapper.MapComputedState, cancellationToken);

		public Task<FSharpResult<CatalogItemComputedState, Exception>> StateSetValue(ApiSession session, string spaceName, Guid id, string value, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.SetComputedState(s, spaceName, protectionOtpToken, id, value, t), CatalogDtoMapper.MapComputedState, cancellationToken);

		public Task<FSharpResult<IReadOnlyList<CatalogStateMeaning>, Exception>> StateGetMeanings(ApiSession session, string spaceName, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.GetStateMeanings(s, spaceName, protectionOtpToken, t), dto => (IReadOnlyList<CatalogStateMeaning>)CatalogDtoMapper.MapStateMeanings(dto), cancellationToken);

		// Server API endpoints

		public Task<FSharpResult<Endpoint[], Exception>> GetEndpointsListAsync(ApiSession session, string spaceName, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.GetServerEndpoints(s, spaceName, protectionOtpToken, t), EndpointDtoMapper.ToEndpoints, cancellationToken);

		public Task<FSharpResult<Endpoint, Exception>> CreateEndpointAsync(ApiSession session, string spaceName, string endpointName, string urlPath, string projectPath, EndpointMethodDto[] methods, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.CreateServerEndpoint(s, spaceName, protectionOtpToken, endpointName, urlPath, projectPath, methods, t), EndpointDtoMapper.ToEndpoint, cancellationToken);

		public Task<FSharpResult<bool, Exception>> DeleteEndpointAsync(ApiSession session, string spaceName, string endpointId, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.DeleteServerEndpoint(s, spaceName, protectionOtpToken, endpointId, t), _ => true, cancellationToken);

		public Task<FSharpResult<EndpointSample[], Exception>> GetEndpointSamplesAsync(ApiSession session, string spaceName, string endpointId, EndpointSampleType sampleType, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.GetEndpointRequestSamples(s, spaceName, protectionOtpToken, endpointId, sampleType, null, null, t), EndpointDtoMapper.ToSamples, cancellationToken);

		// Boards

		public Task<FSharpResult<Board, Exception>> BoardsGetItem(ApiSession session, string spaceName, Guid id, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.GetBoard(s, spaceName, protectionOtpToken, id, t), BoardMapper.ToBoard, cancellationToken);

		public Task<FSharpResult<Board, Exception>> BoardsGetItem(ApiSession session, string spaceName, string name, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.GetBoardByCode(s, spaceName, protectionOtpToken, name, t), BoardMapper.ToBoard, cancellationToken);

		public Task<FSharpResult<string, Exception>> BoardsGetFreeCode(ApiSession session, string spaceName, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.GetFreeBoardCode(s, spaceName, protectionOtpToken, t), dto => dto.Code, cancellationToken);

		public Task<FSharpResult<Board, Exception>> BoardsCreateItem(ApiSession session, string spaceName, Board item, CancellationToken cancellationToken = default) =>
			Call(session, (s, t) => restAdapter.CreateBoard(s, spaceName, protectionOtpToken, BoardMapper.ToCreateBoardRequest(item), t), BoardMapper.ToBoard, cancellationToken);

		public Task<FSharpResult<Board, Exception>> BoardsUpdateItem(ApiSession session, string spaceName, Board item, CancellationToken cancellationToken = default) =>
			Call(session, (s, t) => restAdapter.UpdateBoard(s, spaceName, protectionOtpToken, BoardMapper.ToUpdateBoardRequest(item), t), BoardMapper.ToBoard, cancellationToken);

		public Task<FSharpResult<bool, Exception>> BoardsDeleteItem(ApiSession session, string spaceName, Guid id, CancellationToken cancellationToken = default) =>
			Call(session, (s, t) => restAdapter.DeleteBoard(s, spaceName, protectionOtpToken, id, t), _ => true, cancellationToken);

		public Task<FSharpResult<(List<BoardListItem> items, bool isLastPortion), Exception>> BoardsList(ApiSession session, string spaceName, int start, int limit, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.GetBoards(s, spaceName, protectionOtpToken, start, limit, t),
				dto =>
				{
					var (items, hasMore) = BoardMapper.ToBoardListModel(dto);
					return (items, !hasMore);
				}, cancellationToken);

		// Issues

		public Task<FSharpResult<IssueListResult, Exception>> ListIssues(ApiSession session, string spaceName, Guid boardId, bool includeActive, bool includeArchived, bool includeSnoozed, string? cursor = null, int limit = 50, CancellationToken cancellationToken = default) =>
			Call(session, (s, t) => restAdapter.ListIssues(s, spaceName, protectionOtpToken, boardId, includeActive, includeArchived, includeSnoozed, cursor, limit, t), IssueMapper.ToIssueListResult, cancellationToken);

		public Task<FSharpResult<Issue, Exception>> GetIssueBySlug(ApiSession session, string spaceName, string slug, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.GetIssue(s, spaceName, protectionOtpToken, slug, t), IssueMapper.ToIssue, cancellationToken);

		public Task<FSharpResult<Issue, Exception>> SetIssueSystemState(ApiSession session, string spaceName, string issueSlug, IssueSystemState targetState, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.SetIssueSystemState(s, spaceName, protectionOtpToken, issueSlug, IssueMapper.FromSystemState(targetState), t), IssueMapper.ToIssue, cancellationToken);

		public Task<FSharpResult<IssueSpaceSettings, Exception>> GetIssueSettings(ApiSession session, string spaceName, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.GetIssueSpaceSettings(s, spaceName, protectionOtpToken, t), IssueMapper.ToSpaceSettings, cancellationToken);

		public Task<FSharpResult<IssueSpaceSettings, Exception>> SetIssueSettings(ApiSession session, string spaceName, IssueSpaceSettings settings, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.UpdateIssueSpaceSettings(s, spaceName, protectionOtpToken, IssueMapper.FromSpaceSettings(settings), t), IssueMapper.ToSpaceSettings, cancellationToken);

		public Task<FSharpResult<List<Issue>, Exception>> ForwardIssue(ApiSession session, string spaceName, Guid issueId, Guid targetBoardId, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.ForwardIssue(s, spaceName, protectionOtpToken, issueId, targetBoardId, t), IssueMapper.ToIssueList, cancellationToken);

		public Task<FSharpResult<bool, Exception>> Debug_DeleteIssue(ApiSession session, string spaceName, Guid issueId, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.TryDeleteIssue(s, spaceName, protectionOtpToken, issueId, t), deleted => deleted, cancellationToken);

		public Task<FSharpResult<Issue, Exception>> CreateIssue(ApiSession session, string spaceName, CreateIssueRequest request, CancellationToken cancellationToken)
		{
			var dto = new CreateIssueRequestDto
			{
				Title = request.Title,
				Description = request.Description,
				BoardId = request.BoardId,
				TypeId = request.IssueType?.Id,
				StateId = request.State?.Id,
				AutoArchiveDate = request.AutoArchiveDate?.ToUniversalTime().ToString("s", System.Globalization.CultureInfo.InvariantCulture),
				Assignee = request.Assignee == null ? null : IssueMapper.ToSetAssigneeDto(request.Assignee),
				DueDateLocal = request.DueDateLocal?.ToString("s", System.Globalization.CultureInfo.InvariantCulture),
				IdempotencyKey = request.IdempotencyKey,
				Attachments = request.Attachments?.Select(IssueMapper.FromSetAttachmentRequest).ToList() ?? new List<IssueAttachmentDto>(),
				CustomProperties = request.CustomProperties?.Select(IssueMapper.FromCustomProperty).ToList() ?? new List<IssueCustomPropertyDto>()
			};
			return Call(session, (s, t) => restAdapter.CreateIssue(s, spaceName, protectionOtpToken, dto, t), IssueMapper.ToIssue, cancellationToken);
		}

		public Task<FSharpResult<Issue, Exception>> UpdateIssue(ApiSession session, string spaceName, UpdateIssueRequest request, CancellationToken cancellationToken)
		{
			var dto = new UpdateIssueRequestDto
			{
				Title = request.Title,
				Description = request.Description,
				TypeId = request.Type?.Id,
				StateId = request.State?.Id,
				SystemState = IssueMapper.FromSystemState(request.SystemState),
				Assignee = request.Assignee == null ? null : IssueMapper.ToSetAssigneeDto(request.Assignee),
				DueDateLocal = request.DueDateLocal?.ToString("s", System.Globalization.CultureInfo.InvariantCulture),
				Attachments = request.Attachments?.Select(IssueMapper.FromSetAttachmentRequest).ToList() ?? new List<IssueAttachmentDto>(),
				CustomProperties = request.CustomProperties?.Select(IssueMapper.FromCustomProperty).ToList() ?? new List<IssueCustomPropertyDto>()
			};
			return Call(session, (s, t) => restAdapter.UpdateIssue(s, spaceName, protectionOtpToken, request.Slug, dto, t), IssueMapper.ToIssue, cancellationToken);
		}

		// Computations

		public Task<FSharpResult<ComputationItem, Exception>> StartCatalogItemAsync(ApiSession session, string spaceName, Guid catalogEntityId, ComputationStartOptions options, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.StartCatalogEntity(s, spaceName, protectionOtpToken, ComputationMapper.BuildCatalogStartRequest(catalogEntityId, options), t), ComputationMapper.MapComputationItem, cancellationToken);

		public Task<FSharpResult<ComputationItem, Exception>> GetComputationAsync(ApiSession session, string spaceName, string computationId, bool includeExtendedInfo, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.GetComputationItem(s, spaceName, protectionOtpToken, computationId, includeExtendedInfo, t), ComputationMapper.MapComputationItem, cancellationToken);

		public Task<FSharpResult<bool, Exception>> DismissComputationAsync(ApiSession session, string spaceName, string computationId, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.DeleteComputation(s, spaceName, protectionOtpToken, computationId, t), _ => true, cancellationToken);

		public Task<FSharpResult<DeviceManagementConfiguration, Exception>> GetDeviceManagementConfiguration(ApiSession session, string spaceName, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.GetDeviceManagementConfiguration(s, spaceName, protectionOtpToken, t), SslConfigMapper.ToConfiguration, cancellationToken);

		// Catalog

		public Task<FSharpResult<CatalogItemBase, Exception>> CatalogGetEntity(ApiSession session, string spaceName, Guid id, bool includeMetadata, bool includeRelatedItems, bool includeCommands, bool includeModules, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.GetCatalogEntity(s, spaceName, protectionOtpToken, id, includeCommands, includeRelatedItems, includeMetadata, includeModules, t), CatalogDtoMapper.MapEntityDtoToItem, cancellationToken);

		public Task<FSharpResult<CatalogItemBase, Exception>> CatalogGetEntity(ApiSession session, string spaceName, string path, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.GetCatalogEntityByPath(s, spaceName, protectionOtpToken, path, false, false, t), CatalogDtoMapper.MapEntityDtoToItem, cancellationToken);

		public Task<FSharpResult<CatalogItemBase, Exception>> CatalogGetEntityWithMetadata(ApiSession session, string spaceName, string path, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.GetCatalogEntityByPath(s, spaceName, protectionOtpToken, path, false, true, t), CatalogDtoMapper.MapEntityDtoToItem, cancellationToken);

		public Task<FSharpResult<CatalogItem, Exception>> CatalogCreateItem(ApiSession session, string spaceName, CatalogItem item, Guid? parentDirectoryId = null, CancellationToken cancellationToken = default) =>
			Call(session, (s, t) => restAdapter.CreateCatalogEntity(s, spaceName, protectionOtpToken, CatalogDtoMapper.MapCatalogItemToDto(item, parentDirectoryId), parentDirectoryId, t), dto => (CatalogItem)CatalogDtoMapper.MapEntityDtoToItem(dto), cancellationToken);

		public Task<FSharpResult<CatalogItem, Exception>> CatalogUpdateItem(ApiSession session, string spaceName, CatalogItem item, CancellationToken cancellationToken = default) =>
			Call(session, (s, t) => restAdapter.UpdateCatalogEntity(s, spaceName, protectionOtpToken, CatalogDtoMapper.MapCatalogItemToDto(item, null), t), dto => (CatalogItem)CatalogDtoMapper.MapEntityDtoToItem(dto), cancellationToken);

		public Task<FSharpResult<CatalogItem, Exception>> CatalogMoveItem(ApiSession session, string spaceName, CatalogItem item, CatalogDirectory? newParentFolder = null, OnConflict ifExists = OnConflict.Fail, CancellationToken cancellationToken = default) =>
			Call(session, (s, t) => restAdapter.UpsertCatalogEntity(s, spaceName, protectionOtpToken, item.Id, newParentFolder?.Id, ifExists, t), dto => (CatalogItem)CatalogDtoMapper.MapEntityDtoToItem(dto), cancellationToken);

		public Task<FSharpResult<CatalogItem, Exception>> CatalogRenameItem(ApiSession session, string spaceName, Guid itemId, string desiredName, OnConflict ifExists = OnConflict.Fail, CancellationToken cancellationToken = default) =>
			Call(session, (s, t) => restAdapter.ReplaceCatalogEntity(s, spaceName, protectionOtpToken, itemId, desiredName, ifExists, t), dto => (CatalogItem)CatalogDtoMapper.MapEntityDtoToItem(dto), cancellationToken);

		public Task<FSharpResult<CatalogDirectory, Exception>> CatalogCreateDirectory(ApiSession session, string spaceName, string directoryName, Guid? parentDirectoryId = null, CancellationToken cancellationToken = default) =>
			Call(session, (s, t) => restAdapter.CreateCatalogDirectory(s, spaceName, protectionOtpToken, directoryName, parentDirectoryId, t), dto => (CatalogDirectory)CatalogDtoMapper.MapEntityDtoToItem(dto), cancellationToken);

		public Task<FSharpResult<CatalogDirectory, Exception>> CatalogMoveDirectory(ApiSession session, string spaceName, CatalogDirectory directory, CatalogDirectory? targetDirectory = null, CancellationToken cancellationToken = default) =>
			Call(session, (s, t) => restAdapter.MoveCatalogEntity(s, spaceName, protectionOtpToken, directory.Id, targetDirectory?.Id, t), dto => (CatalogDirectory)CatalogDtoMapper.MapEntityDtoToItem(dto), cancellationToken);

		public Task<FSharpResult<CatalogDirectory, Exception>> CatalogRenameDirectory(ApiSession session, string spaceName, Guid directoryId, string desiredName, CancellationToken cancellationToken = default) =>
			Call(session, (s, t) => restAdapter.RenameCatalogEntity(s, spaceName, protectionOtpToken, directoryId, desiredName, t), dto => (CatalogDirectory)CatalogDtoMapper.MapEntityDtoToItem(dto), cancellationToken);

		public Task<FSharpResult<(List<CatalogItemBase> items, bool isLastPortion), Exception>> CatalogListRecordsAsync(ApiSession session, string spaceName, Guid? parentId, bool includeMetricValues, int start, int limit, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.ListCatalogEntities(s, spaceName, protectionOtpToken, parentId, includeMetricValues, start, limit, t),
				dto => (dto.Items.Select(CatalogDtoMapper.MapEntityDtoToItem).ToList(), !dto.HasMore), cancellationToken);

		public Task<FSharpResult<ParameterBase[], Exception>> CatalogGetEntityParametersAsync(ApiSession session, string spaceName, Guid entityId, CancellationToken cancellationToken, bool includeUploadParameters = false) =>
			Call(session, (s, t) => restAdapter.GetCatalogItemParametersInfo(s, spaceName, protectionOtpToken, entityId, t, includeUploadParameters), CatalogDtoMapper.MapParameters, cancellationToken);

		public Task<FSharpResult<ParameterBase[], Exception>> CatalogGetProjectParametersAsync(ApiSession session, string spaceName, string projectPath, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.GetCatalogProjectInfo(s, spaceName, protectionOtpToken, projectPath, t), CatalogDtoMapper.MapParameters, cancellationToken);

		public Task<FSharpResult<ComputationItem, Exception>> StartCatalogCommandAsync(ApiSession session, string spaceName, Guid catalogEntityId, Guid commandId, ComputationStartOptions options, CancellationToken cancellationToken)
		{
			CatalogEntityStartRequestDto request = ComputationMapper.BuildCatalogStartRequest(catalogEntityId, options);
			request.CatalogCommandId = commandId;
			return Call(session, (s, t) => restAdapter.StartCatalogEntityRun(s, spaceName, protectionOtpToken, request, t), ComputationMapper.MapComputationItem, cancellationToken);
		}

		public Task<FSharpResult<CatalogEvaluateAssetResponse, Exception>> CatalogEvaluateAssetAsync(ApiSession session, string spaceName, CatalogEvaluateAssetRequest request, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.EvaluateCatalogItem(s, spaceName, protectionOtpToken, request.AssetId, CatalogDtoMapper.MapEvaluateRequest(request), t), CatalogDtoMapper.MapEvaluateResponse, cancellationToken);

		public Task<FSharpResult<CatalogItemBase, Exception>> CatalogSetItemCommands(ApiSession session, string spaceName, Guid itemId, CatalogItemCommandBase[] commands, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.SetCatalogItemCommands(s, spaceName, protectionOtpToken, itemId,
					new SetCatalogItemCommandsRequestDto { Commands = commands.Select(command => CatalogDtoMapper.MapCommandToDto(command, itemId)).ToArray() }, t),
				CatalogDtoMapper.MapEntityDtoToItem, cancellationToken);

		/// <summary>
		/// The free text goes as the search text and the "equals" pairs as the required property
		/// text; the search covers the given directory and everything under it.
		/// </summary>
		public Task<FSharpResult<(List<CatalogSearchResult> results, bool isLastPortion), Exception>> CatalogSearchRecordsAsync(ApiSession session, string spaceName, SearchOptions searchOptions, int start, int limit, CancellationToken cancellationToken)
		{
			searchOptions.EnsureValid();
			var (searchText, _, shouldEqual) = searchOptions.Build();
			return Call(session, (s, t) => restAdapter.SearchCatalog(s, spaceName, protectionOtpToken, searchText, shouldEqual, null, false, searchOptions.ParentDirectory, true, start, limit, t),
				dto => (CatalogDtoMapper.MapSearchResults(dto), !dto.HasMore), cancellationToken);
		}

		public Task<FSharpResult<DiscoveredServerUser, Exception>> LookupUser(ApiSession session, string userId, CancellationToken cancellationToken) =>
			Call(session, (s, t) => restAdapter.GetUserDirectoryItem(s, protectionOtpToken, userId, t), DiscoveredServerUserMapper.ToDiscoveredServerUser, cancellationToken);

		// Shared memory

		public Task<FSharpResult<Morph.FSContracts.Cell, Exception>> SharedMemoryIncrement(ApiSession session, string spaceName, string key, decimal value, MissingKeyBehavior missingKeyBehavior, CancellationToken cancellationToken)
		{
			var request = new IncrementSharedMemoryValueDto
			{
				Key = key,
				Value = value,
				MissingKeyBehavior = missingKeyBehavior.ToString()
			};
			return Call(session, (s, t) => restAdapter.IncrementSharedMemoryValue(s, spaceName, protectionOtpToken, MutableStateLockTime, request, t),
				dto => dto.Value.HasValue ? Morph.FSContracts.Cell.NewNumber(dto.Value.Value) : Morph.FSContracts.Cell.Nothing, cancellationToken);
		}

		public Task<FSharpResult<List<SharedMemoryListRecord>, Exception>> SharedMemoryRecallList(ApiSession session, string spaceName, string[] keys, SharedMemoryRecallKeyNotFoundOption keyNotFoundOption, CancellationToken cancellationToken)
		{
			var request = new SharedMemoryRecallListRequestDto
			{
				Keys = keys,
				KeyNotFoundOption = keyNotFoundOption.ToString()
			};
			return Call(session, (s, t) => restAdapter.GetSharedMemoryRecallList(s, spaceName, protectionOtpToken, request, t),
				dto => dto.Items.Select(item => new SharedMemoryListRecord(item.Key, ToCell(item.Value), item.Author, item.Modified)).ToList(), cancellationToken);
		}

		/// <summary>
		/// A shared memory value as the server sends it: the type code names the cell kind and the
		/// contents hold its text, numbers in invariant culture. A missing value is an empty cell.
		/// </summary>
		private static Morph.FSContracts.Cell ToCell(SharedMemoryValueDto value)
		{
			if (value == null)
			{
				return Morph.FSContracts.Cell.Nothing;
			}
			switch (value.TypeCode)
			{
				case SharedMemoryValueDto.TypeCodes.Number:
					return Morph.FSContracts.Cell.NewNumber(decimal.Parse(value.Contents, System.Globalization.NumberStyles.Number | System.Globalization.NumberStyles.AllowExponent, System.Globalization.CultureInfo.InvariantCulture));
				case SharedMemoryValueDto.TypeCodes.Boolean:
					return Morph.FSContracts.Cell.NewBoolean(bool.Parse(value.Contents));
				case SharedMemoryValueDto.TypeCodes.Text:
					return Morph.FSContracts.Cell.NewText(value.Contents ?? string.Empty);
				case SharedMemoryValueDto.TypeCodes.Error:
					return Morph.FSContracts.Cell.NewError(value.Contents ?? string.Empty);
				default:
					return Morph.FSContracts.Cell.Nothing;
			}
		}

		public Task<FSharpResult<Morph.FSContracts.WebHookGetMessagesResponse, Exception>> GatewayGetMessagesAsync(Morph.FSContracts.WebHookGetMessagesRequest getMessagesRequest, Morph.FSContracts.GatewayEndpointLink gatewayEndpointLink, CancellationToken cancellationToken)
		{
			if (getMessagesRequest == null)
			{
				throw new ArgumentNullException(nameof(getMessagesRequest));
			}
			WebHookGetMessagesRequestDto request = WebHookDtoMapper.ToGetMessagesRequestDto(getMessagesRequest, gatewayEndpointLink);
			return WrappedNoSession(t => ToResult(restAdapter.GetWebHookMessages(protectionOtpToken, request, t), WebHookDtoMapper.ToGetMessagesResponse), cancellationToken, OperationType.ShortOperation);
		}
	}
}
