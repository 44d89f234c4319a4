using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.DataDrivers.PowerBi.Client.Dto;

/// <summary>
/// Response of the Power BI "Dataflows - Get Dataflows" request.
/// </summary>
public sealed class DataflowsListResponseDto
{
    [JsonProperty("value")]
    public DataflowListItemDto[] Value { get; set; }
}

/// <summary>
/// A Power BI dataflow as the dataflows list returns it (the service names its id "objectId").
/// </summary>
public sealed class DataflowListItemDto
{
    [JsonProperty("objectId")]
    public Guid Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("description")]
    public string Description { get; set; }

    [JsonProperty("configuredBy")]
    public string ConfiguredBy { get; set; }
}

/// <summary>
/// Mail notification the service sends when a refresh ends; written by name.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum NotifyOption
{
    NoNotification,
    MailOnFailure,
    MailOnCompletion
}

/// <summary>
/// Body of the "Dataflows - Refresh Dataflow" request.
/// </summary>
public sealed class RefreshDataflowRequestDto
{
    [JsonProperty("notifyOption")]
    public NotifyOption NotifyOption { get; set; }
}

/// <summary>
/// Body of the "Datasets - Refresh Dataset" request.
/// </summary>
public sealed class RefreshDatasetRequestDto
{
    [JsonProperty("notifyOption")]
    public NotifyOption NotifyOption { get; set; }
}
