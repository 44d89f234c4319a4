using Newtonsoft.Json;

namespace Morph.DataDrivers.PowerBi.Client.Dto;

/// <summary>
/// Response of the Power BI "Datasets - Get Datasets" request.
/// </summary>
public sealed class DatasetsListResponseDto
{
    [JsonProperty("value")]
    public DatasetMetadataDto[] Value { get; set; }
}

/// <summary>
/// A Power BI dataset (semantic model) as the datasets list returns it.
/// </summary>
public sealed class DatasetMetadataDto
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("targetStorageMode")]
    public string TargetStorageMode { get; set; }

    [JsonProperty("isRefreshable")]
    public bool IsRefreshable { get; set; }

    [JsonProperty("addRowsAPIEnabled")]
    public bool AddRowsApiEnabled { get; set; }

    [JsonProperty("configuredBy")]
    public string ConfiguredBy { get; set; }
}
