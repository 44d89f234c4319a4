using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using Morph.AgentContracts.RPCModels.CatalogOperations;
using Morph.AgentContracts.RPCModels.CatalogOperations.ResultDtos;
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Configuration;

namespace Morph.AgentContracts.RPCContracts.Dispatcher {

	/// <summary>
	/// Group of contracts related to catalog items management.
	/// </summary>
	[Service ("grpc/catalog")]
	[ServiceContract]
	public interface IAgentCatalogOperationsRPCController {

		#region Issue operations

		#region Issue Query Operations

		/// <summary>
		/// Lists issues in a specific search filter if provided.
		/// </summary>
		/// <param name="request">Issues list request contract.</param>
		/// <param name="context">CallContext for gRPC communication.</param>
		/// <returns>Returns a collection of issues </returns>
		[OperationContract]
		Task<List<IssueItemDto>> ListIssues (IssuesListRpcRequestDto request, CallContext context = default);

		/// <summary>
		/// Lists available boards for issues.
		/// </summary>
		/// <param name="request">Boards list request contract.</param>
		/// <param name="context">CallContext for gRPC communication.</param>
		/// <returns>A collection of boards.</returns>
		[OperationContract]
		Task<List<BoardsItemDto>> ListBoards (BoardsListRpcRequestDto request, CallContext context = default);

		#endregion

		/// <summary>
		/// Creates an issue. The provided boardId,state and writer must be valid, custom property values must be correct.
		/// Example: state 2 is regular, you cannot use state value 4 before creating a state with alias 4.
		/// Example: custom property 2 is a text custom property, you cannot use value 4 which is an URL custom property.
		/// </summary>
		/// <param name="request">Issue create request contract.</param>
		/// <returns></returns>
		[OperationContract]
		Task CreateIssue (CreateIssueRpcRequestDto request, CallContext context = default);

		/// <summary>
		/// Archives an issue referenced by <paramref name="request"/>. For already archived issues, the method silently ignores operation.
		/// </summary>
		/// <param name="request">Issue archive request contract.</param>
		/// <returns></returns>
		[OperationContract]
		Task ArchiveIssue (ArchiveIssueRpcRequestDto request, CallContext context = default);

		#endregion

		#region Domain Triggers Catalog Items Operations

		#region Catalog Listing Operations

		/// <summary>
		/// Lists catalog items (directories, metrics, state, datasets etc.).
		/// </summary>
		/// <param name="request">list catalog items request contract.</param>
		/// <param name="context">CallContext for gRPC communication.</param>
		/// <returns>Returns a <see cref="CatalogItemDto">CatalogItemDto</see> list.</returns>
		[OperationContract]
		Task<List<CatalogItemDto>> ListItems (
			CatalogListItemsRpcRequestDto request,
			CallContext context = default);


		/// <summary>
		/// Lists only catalog directories.
		/// </summary>
		/// <param name="request">list catalog items request contract.</param>
		/// <param name="context">CallContext for gRPC communication.</param>
		/// <returns>Returns a <see cref="CatalogDirectoryDto">CatalogDirectoryDto</see> list.</returns>
		[OperationContract]
		Task<List<CatalogDirectoryDto>> ListDirectories (
			CatalogListItemsRpcRequestDto request,
			CallContext context = default);


		/// <summary>
		/// Lists only custom fields associated with catalog items.
		/// </summary>
		/// <param name="request">list catalog items request contract.</param>
		/// <param name="context">CallContext for gRPC communication.</param>
		/// <returns>Returns a <see cref="CatalogFieldDto">CatalogFieldDto</see> list.</returns>
		[OperationContract]
		Task<List<CatalogFieldDto>> ListFields (
			CatalogListItemsRpcRequestDto request,
			CallContext context = default);

		#endregion

		#region Catalog Custom Fields Operations

		/// <summary>
		/// Adds or updates custom fields for a catalog item.
		/// A custom field must be valid if provided in the request.
		/// Field values type numbers (int, int64 or int32) are accepted.
		/// Add a new field by providing field's name, update an existing one by providing a fieldId.
		/// </summary>
		/// <param name="request">Catalog custom field add or update request.</param>
		/// <returns></returns>
		[OperationContract]
		Task AddOrUpdateFields (CatalogAddOrUpdateFieldsRpcRequestDto request, CallContext context = default);


		/// <summary>
		/// Updates a catalog item description in one or more supported formats.
		/// A catalog item must exist.
		/// </summary>
		/// <param name="request">Catalog item description update request.</param>
		/// <returns></returns>
		[OperationContract]
		Task UpdateDescriptions (CatalogUpdateDescriptionsRpcRequestDto request, CallContext context = default);


		/// <summary>
		/// Deletes custom fields (not built ins or system properties) from catalog items.
		/// A catalog item must exist and have the same type as the referenced field.
		/// </summary>
		/// <param name="request">Delete catalog custom fields request.</param>
		/// <returns></returns>
		[OperationContract]
		Task DeleteFields (CatalogDeleteFieldsRpcRequestDto request, CallContext context = default);

		#endregion

		#region Catalog Metric Value Operations

		/// <summary>
		/// Sets a catalog item metric value given a number and if a plan should be scheduled.
		/// The itemId/idPath must exist and must be of a metric type to be accepted.
		/// Since the <paramref name="request"/> accepts a number, the value 12.345 will be interpreted as 12 when set in de catalog item.
		/// </summary>
		/// <param name="request">set metric value request contract.</param>
		/// <param name="context">CallContext for gRPC communication.</param>
		[OperationContract]
		Task SetMetricValue (CatalogSetMetricValueRpcRequestDto request, CallContext context = default);


		/// <summary>
		/// Gets the value of a catalog metric given an <paramref name="request"/> containing the catalog item id or path
		/// for the referenced metric. The referenced item must exist so it can be queried.
		/// </summary>
		/// <param name="request">request containing the catalog item id or path.</param>
		/// <param name="context">CallContext for gRPC communication.</param>
		/// <returns></returns>
		[OperationContract]
		Task<CatalogMetricValueDto> GetMetricValue (
			CatalogListItemsRpcRequestDto request,
			CallContext context = default);


		/// <summary>
		/// Increments a metric, given a <paramref name="request"/> under the catalog item. The referenced metric must exist.
		/// </summary>
		/// <param name="request">set metric value request contract.</param>
		/// <param name="context">CallContext for gRPC communication.</param>
		/// <returns></returns>
		[OperationContract]
		Task IncrementMetric (CatalogSetMetricValueRpcRequestDto request, CallContext context = default);

		#endregion

		#region Catalog State Value Operations

		/// <summary>
		/// Sets a catalog item state given a number and if a plan should be scheduled.
		/// The itemId/idPath must exist and must be of a state type.
		/// </summary>
		/// <param name="request">set state value request contract.</param>
		/// <param name="context">CallContext for gRPC communication.</param>
		[OperationContract]
		Task SetStateValue (CatalogSetStateValueRpcRequestDto request, CallContext context = default);


		/// <summary>
		/// Gets the value of a catalog state item given an <paramref name="request"/> containing the catalog item id or path
		/// for the referenced state. The referenced item must exist and be of state type.
		/// </summary>
		/// <param name="request">request contract containing the catalog item id or path.</param>
		/// <param name="context">CallContext for gRPC communication.</param>
		/// <returns></returns>
		[OperationContract]
		Task<CatalogStateValueDto> GetStateValue (
			CatalogListItemsRpcRequestDto request, CallContext context = default);

		#endregion

		#region Catalog Directory Operations

		/// <summary>
		/// Creates a directory given an <paramref name="request"/>. The parent directory must exists,
		/// the new directory name must be unique and there should be path constraints not violated.
		/// </summary>
		/// <param name="request">Catalog create directory request contract.</param>
		/// <param name="context">CallContext for gRPC communication.</param>
		/// <returns></returns>
		[OperationContract]
		Task CreateDirectory (CatalogCreateRenameDirectoryRpcRequestDto request, CallContext context = default);


		/// <summary>
		/// Renames a directory given an <paramref name="request"/>. The referenced directory must exists
		/// and the provided nex item name must be valid and unique within the directory being renamed.
		/// </summary>
		/// <param name="request">Catalog rename directory request contract.</param>
		/// <param name="context">CallContext for gRPC communication.</param>
		/// <returns></returns>
		[OperationContract]
		Task RenameDirectory (CatalogCreateRenameDirectoryRpcRequestDto request, CallContext context = default);


		/// <summary>
		/// Moves a catalog directory under another parent directory. Both directories must exist, and the source directory must have
		/// a valid and unique name within the destination directory.
		/// </summary>
		/// <param name="request">Catalog directory move request contract.</param>
		/// <param name="context">CallContext for gRPC communication.</param>
		/// <returns></returns>
		[OperationContract]
		Task MoveDirectory (CatalogMoveDirectoryRpcRequestDto request, CallContext context = default);


		/// <summary>
		/// Deletes a catalog directory of directory type from the catalog.
		/// </summary>
		/// <param name="request">Catalog delete item request contract.</param>
		/// <param name="context">CallContext for gRPC communication.</param>
		/// <returns></returns>
		[OperationContract]
		Task DeleteDirectory (CatalogDeleteItemRpcRequestDto request, CallContext context = default);

		#endregion

		#region Catalog Item Operations

		/// <summary>
		/// Deletes a catalog item from the catalog.
		/// </summary>
		/// <param name="request">Catalog delete item request contract.</param>
		/// <param name="context">CallContext for gRPC communication.</param>
		/// <returns></returns>
		[OperationContract]
		Task DeleteItem (CatalogDeleteItemRpcRequestDto request, CallContext context = default);


		/// <summary>
		/// Moves a catalog item under a destination directory. Both the item and the destination directory must exist,
		/// and the new item name must be unique within the destination directory.
		/// </summary>
		/// <param name="request">Catalog item move request contract.</param>
		/// <param name="context">CallContext for gRPC communication.</param>
		/// <returns></returns>
		[OperationContract]
		Task MoveItem (CatalogMoveItemRpcRequestDto request, CallContext context = default);


		/// <summary>
		/// Renames a catalog item,. The referenced directory by the id or path must exists and the new name must be unique within
		/// the item's parent directory.
		/// </summary>
		/// <param name="request">Catalog item rename request contract.</param>
		/// <param name="context">CallContext for gRPC communication.</param>
		/// <returns></returns>
		[OperationContract]
		Task RenameItem (CatalogRenameItemRpcRequestDto request, CallContext context = default);

		#endregion

		#region Catalog Asset Operations

		/// <summary>
		/// Resolves an URL or a file catalog asset into its underlying type (dataset, webLink, fileLink).
		/// </summary>
		/// <param name="request">Resolve asset request contract.</param>
		/// <param name="context">CallContext for gRPC communication.</param>
		/// <returns>Resolve asset response in with the catalog asset details on success.</returns>
		[OperationContract]
		Task<CatalogResolveAssetRpcResponseDto> ResolveAsset (
			CatalogResolveAssetRpcRequestDto request, CallContext context = default);


		/// <summary>
		/// Retrieves an URL catalog item into a project services group in the runtime session/server project data scope space.
		/// The scope space fill ot materialize the remote downloaded content into an output file.
		/// </summary>
		/// <param name="request">Retrieve URL catalog item request contract.</param>
		/// <returns> Retrieve catalog item with missing properties could not materialize the catalog item underlying file since
		/// the item is not linked to a local file.
		/// </returns>
		[OperationContract]
		Task<RetrieveItemResultDto> RetrieveUrlItem (
			CatalogRetrieveUrlItemRpcRequestDto request, CallContext context = default);


		/// <summary>
		/// Retrieves a file catalog item into a project services group in the runtime session/server project data scope space.
		/// The project services group will bear the file catalog item with its corresponding type only if the user has the permissions
		/// to <see cref="ServerSpaceFileAccessModeDto.Read">Read</see> the underlying catalog item's file.
		/// </summary>
		/// <param name="request">Retrieve file catalog item request contract.</param>
		/// <returns>Retrieve catalog item result with missing properties could not retrieve the scope's file.
		/// Undetermined properties with values different than null will be available when resolving the item to project services.</returns>
		[OperationContract]
		Task<RetrieveItemResultDto> RetrieveFileItem (
			CatalogRetrieveFileItemRpcRequestDto request, CallContext context = default);


		/// <summary>
		/// Retrieves a dataset catalog item into a project services group in the runtime session/server project data scope space.
		/// The underlying catalog item's file must exist in the persisted session scope project data space to be accepted. Also,
		/// the user must have the necessary permissions to <see cref="ServerSpaceFileAccessModeDto.Read">Read</see> the catalog
		/// item's underlying file.
		/// </summary>
		/// <param name="request">Retrieve dataset catalog item request contract.</param>
		/// <returns>Retrieve catalog item result with missing properties could not retrieve the scope's file.
		/// Undetermines properties with values different than null will be available when resolving the item to project services.</returns>
		[OperationContract]
		Task<RetrieveItemResultDto> RetrieveDatasetItem (
			CatalogRetrieveDatasetItemRpcRequestDto request, CallContext context = default);

		#endregion

		#endregion

	}
}
