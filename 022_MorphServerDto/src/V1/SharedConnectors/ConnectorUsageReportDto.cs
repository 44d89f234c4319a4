/*
 * Reports where a connector is used, grouping usage items by kind: tasks, task triggers, assets,
 * API endpoints, web tasks and board sections. Each item is a display name and a URL, both
 * nullable, and the JSON names are snake_case.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.SharedConnectors;

public sealed class ConnectorUsageItemDto
{
    [JsonProperty("display_name")]
    public string? DisplayName { get; set; }

    [JsonProperty("url")]
    public string? Url { get; set; }
}

public sealed class ConnectorUsageReportDto
{
    [JsonProperty("connector_name")]
    public string? ConnectorName { get; set; }

    /// <summary>
    /// Each list starts empty, so a kind with no usages serializes as an empty array unless null is
    /// assigned.
    /// </summary>
    [JsonProperty("tasks")]
    public List<ConnectorUsageItemDto> Tasks { get; set; } = new List<ConnectorUsageItemDto>();

    [JsonProperty("task_triggers")]
    public List<ConnectorUsageItemDto> TaskTriggers { get; set; } = new List<ConnectorUsageItemDto>();

    [JsonProperty("assets")]
    public List<ConnectorUsageItemDto> Assets { get; set; } = new List<ConnectorUsageItemDto>();

    [JsonProperty("api_endpoints")]
    public List<ConnectorUsageItemDto> ApiEndpoints { get; set; } = new List<ConnectorUsageItemDto>();

    [JsonProperty("web_tasks")]
    public List<ConnectorUsageItemDto> WebTasks { get; set; } = new List<ConnectorUsageItemDto>();

    [JsonProperty("board_sections")]
    public List<ConnectorUsageItemDto> BoardSections { get; set; } = new List<ConnectorUsageItemDto>();
}
