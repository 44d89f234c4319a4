/// <summary>
/// URL segments of the server calls that ExtendedApiEndpoints joins (relative to the REST client's
/// api/v1/ root). The values follow the server's own routes; a segment the server does not have a
/// route for is marked as such.
/// </summary>
internal static class Routes
{
	// The REST client already sends everything under api/v1/, so "Api" adds nothing.
	public const string Api = "";

	public const string Space = "space";

	public const string Admin = "api-server";
	public const string ApiServerEndpoints = "endpoints";
	public const string Samples = "request-samples";
	public const string Recall = "items";

	public const string Auth = "auth";
	public const string WebAuthDeviceAuthRequest = "device/request";
	public const string WebAuthDeviceAuthResultCheck = "device/result";
	public const string WebAuthDeviceAuthCancel = "device/cancel";
	public const string WebIdPList = "auth/idp-list";

	public const string License = "dynamicLicenses";
	public const string ObtainLicense = "obtainLicense";
	public const string PreviewLicense = "previewLicense";

	public const string Boards = "boards";
	public const string Item = "item";
	public const string Items = "directory";
	public const string ByCode = "name";
	public const string FreeBoardCode = "code";
	// The paged lists of boards and of a board's issues: the server's "browse" actions (its "list" ones are the old
	// v596 answers: boards of the older form, issues under "issues" with no cursor).
	public const string Lists = "browse";
	public const string List = "list";
	// No server route yet: board attachments and raw reads.
	public const string Attachments = "attachments";
	public const string FileContent = "content";
	public const string FileStream = "stream";
	public const string Raw = "raw";
	public const string ByKey = "key";
	public const string Section = "section";
	public const string Charts = "charts";
	public const string Dataset = "dataset";
	public const string AnalysisView = "analysisview";
	public const string Dset = "dset";

	public const string Catalog = "catalog";
	public const string GetItemByPath = "resolve";
	public const string Search = "find";
	public const string MoveItem = "move";
	public const string RenameItem = "rename";
	public const string Evaluate = "evaluate";
	public const string Parameters = "parameters";
	public const string Projects = "project";
	public const string Info = "getParameters";
	public const string Download = "staticFile";
	public const string InputDatasetUpload = "input-dataset";
	public const string SpaceFileUpload = "from-space-file";
	// No server route yet: an input dataset made from a result.
	public const string ResultUpload = "from-result";
	// No server route yet under api/v1: the catalog's file store.
	public const string CatalogFiles = "catalog-files";
	public const string Files = "files";

	public const string Result = "result";

	public const string Computations = "computations";
	public const string Start = "start";
	public const string Folders = "catalog-command";
	public const string Active = "my";
	public const string Needed = "extended";

	public const string ComputedMetric = "metrics";
	public const string ComputedState = "states";
	public const string New = "previewItem";
	public const string Value = "value";
	public const string Increment = "incrementValue";
	public const string StateMeanings = "meanings";

	public const string CatalogValues = "mutable";
	public const string SnapshotView = "snapshot";

	public const string SharedMemory = "sharedmemory";
	public const string Counters = "number";
	public const string Next = "increment";
	public const string SharedMemoryValues = "sharedmemory";

	public const string SharedConnectors = "connectors";
	public const string Delete = "delete";
	public const string ValidatePassword = "validateWritePassword";
	// No server route yet: changing a shared connector's write password.
	public const string ChangeSecret = "changeWritePassword";

	public const string Issues = "issues";
	public const string ByBoard = "board";
	public const string ForwardIssue = "forward";
	public const string SystemState = "setSystemState";
	public const string Settings = "settings";

	public const string Uploads = "uploads";
	public const string Contexts = "context";
	public const string Upload = "slot";
	public const string UploadedFiles = "file";

	public const string Datasets = "datasetops";
	public const string Append = "append";
	public const string Devices = "device-management-configuration";

	public const string UsersDirectory = "users-directory";
	public const string UsersSearch = "search";
	public const string UsersItem = "lookup";

	public const string WebHooks = "gateway";
	public const string WebHooksV1 = "messages";
	public const string WebHookGetMessages = "retrieve";
	public const string WebHookAcknowledgeMessages = "acknowledge";

	public const string Time = "server/time";
}

/// <summary>
/// Query parameter and header names of the server calls that ExtendedApiEndpoints makes, as the
/// server reads them.
/// </summary>
internal static class ParameterNames
{
	public const string ValueSeparator = ",";
	public const string TrueValue = "true";

	public const string Offset = "offset";
	public const string Limit = "limit";
	public const string Cursor = "cursor";
	public const string Segments = "include";
	// GetActiveComputations sends its extended-info flag here; the server's list action (computations/list/catalog/my)
	// reads it as "extendedMode".
	public const string Needed = "extendedMode";
	public const string ItemId = "id";
	public const string Path = "path";
	public const string Target = "to";
	public const string OnConflict = "ifExists";
	// The parent folder of a new catalog directory or item; the server's create actions (catalog/directory,
	// catalog/item) read it as "parent".
	public const string ParentItemId = "parent";
	// ListCatalogEntities and SearchCatalog send their flag in this slot (the client passes the list's includeMetricValues
	// there); the server's list and find actions read it as "metricValues".
	public const string Recursive = "metricValues";
	public const string Metadata = "fetch";
	// GetCatalogEntity and GetCatalogEntityByPath send their first flag in this slot (the client passes its
	// includeCommands there); the server's entry and resolve actions read it as "commands".
	public const string IncludeChildren = "commands";
	public const string IncludeDatasetSchema = "related";
	public const string IncludeItemAttributes = "modules";
	// GetCatalogItemParametersInfo sends its flag here (the client passes CatalogGetEntityParametersAsync's
	// includeUploadParameters); the server's parameters action (catalog/item/{id}/parameters) reads it under that name.
	public const string IncludeValues = "includeUploadParameters";
	public const string Search = "q";
	public const string Tag = "require";
	public const string Type = "type";
	public const string ScopeType = "scope";
	public const string ScopeId = "directoryId";
	public const string ExactMatch = "exact";
	public const string FileName = "fileName";
	public const string ChartName = "chartName";
	public const string IncludeArchived = "includeArchived";
	// The issue list sends its three flags in these slots; the server reads them as the active
	// and snoozed flags beside includeArchived.
	public const string IncludeClosed = "includeActive";
	public const string IncludeDeleted = "includeSnoozed";
	// DeleteMutableStateKey sends its flag here (the client passes MutableStateDelete's softDelete); the server's
	// mutable state delete action (mutable/{connector}/{key}) reads it as "softDelete".
	public const string IgnorePreviousValue = "softDelete";
	public const string AppendDefinition = "appendDatasetDto";

	// The V6 shared connector calls say so under the header the server reads (ClientSupportedFeaturesBuilder.IsSharedConnectorsV6Client).
	public const string ApiVersionHeader = "X-SharedConnectors-V6";
	public const string ApiVersionV6 = "true";
	public const string LockExpiration = "X-Lock-Expiration";
	public const string FileIdHeader = "X-File-Id";
	public const string FileNameHeader = "X-File-Name";
	public const string DomainUsername = "X-ClientIdentity";
}
