/*
 * Records that carry the result of looking up where one named connector is used. The report holds
 * the connector name and one list for each kind of user: tasks, web tasks, catalog assets, API
 * endpoints, poller triggers and boards. Each entry keeps the ids and names needed to list it.
 */
namespace Morph.Server.BusinessLogic.Services.ConnectorUsages;

public sealed record WebTaskUsage(string WebTaskId, string WebTaskName);

public sealed record CatalogAssetUsage(Guid AssetId, string DisplayName);

public sealed record ApiEndpointUsage(string EndpointId, string EndpointName);

public sealed record PollerTriggerUsage(
    Guid TaskId,
    string TriggerId,
    string TriggerDescription
);

public sealed record BoardUsage(
    string BoardCode,
    string BoardName,
    string SectionDisplayName
);

/// <summary>
/// The result of a connector usage lookup.
/// </summary>
public sealed record ConnectorUsageReport(
    string ConnectorName,
    IReadOnlyList<TaskUsage> Tasks,
    IReadOnlyList<WebTaskUsage> WebTasks,
    IReadOnlyList<CatalogAssetUsage> CatalogAssets,
    IReadOnlyList<ApiEndpointUsage> ApiEndpoints,
    IReadOnlyList<PollerTriggerUsage> PollerTriggers,
    IReadOnlyList<BoardUsage> Boards
);
