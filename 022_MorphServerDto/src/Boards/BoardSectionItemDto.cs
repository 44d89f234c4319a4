using Morph.Server.Dto.Catalog;
using Newtonsoft.Json;
using BoardShortcutParameterDto = Morph.DataDrivers.ExtendedMorphSdk.Dto.BoardShortcutParameterDto;
using CatalogMetricFormatDto = Morph.DataDrivers.ExtendedMorphSdk.Dto.CatalogMetricFormatDto;

namespace Morph.Server.Dto.Boards;

/// <summary>
/// An item in a section: TypeCode (placeholder, metric, sharedMemoryMetric, state, sharedMemoryState,
/// speedDialCatalog, speedDialServerPath, speedDialUrl) says which of the other members apply.
/// </summary>
public class BoardSectionItemDto
{
    [JsonProperty("typeCode")]
    public string TypeCode { get; set; }

    [JsonProperty("icon", NullValueHandling = NullValueHandling.Ignore)]
    public string Icon { get; set; }

    [JsonProperty("catalogItemId", NullValueHandling = NullValueHandling.Ignore)]
    public Guid? CatalogItemId { get; set; }

    [JsonProperty("catalogItemResultTypeCode", NullValueHandling = NullValueHandling.Ignore)]
    public string CatalogItemResultTypeCode { get; set; }

    [JsonProperty("displayName", NullValueHandling = NullValueHandling.Ignore)]
    public string DisplayName { get; set; }

    [JsonProperty("sharedMemoryKey", NullValueHandling = NullValueHandling.Ignore)]
    public string SharedMemoryKey { get; set; }

    [JsonProperty("formatDefinition", NullValueHandling = NullValueHandling.Ignore)]
    public CatalogMetricFormatDto FormatDefinition { get; set; }

    [JsonProperty("rules", NullValueHandling = NullValueHandling.Ignore)]
    public CatalogStateRuleDto[] Rules { get; set; }

    [JsonProperty("metricValue", NullValueHandling = NullValueHandling.Ignore)]
    public CatalogComputedMetricDto MetricValue { get; set; }

    [JsonProperty("stateValue", NullValueHandling = NullValueHandling.Ignore)]
    public CatalogComputedStateDto StateValue { get; set; }

    [JsonProperty("isMissing", NullValueHandling = NullValueHandling.Ignore)]
    public bool? IsMissing { get; set; }

    [JsonProperty("useNonDefaultParameters", NullValueHandling = NullValueHandling.Ignore)]
    public bool? UseNonDefaultParameters { get; set; }

    [JsonProperty("promptForParameters", NullValueHandling = NullValueHandling.Ignore)]
    public bool? PromptForParameters { get; set; }

    [JsonProperty("parameters", NullValueHandling = NullValueHandling.Ignore)]
    public BoardShortcutParameterDto[] Parameters { get; set; }

    [JsonProperty("serverPath", NullValueHandling = NullValueHandling.Ignore)]
    public string ServerPath { get; set; }

    [JsonProperty("serverPathType", NullValueHandling = NullValueHandling.Ignore)]
    public string ServerPathType { get; set; }

    [JsonProperty("url", NullValueHandling = NullValueHandling.Ignore)]
    public string Url { get; set; }

    [JsonProperty("label", NullValueHandling = NullValueHandling.Ignore)]
    public string Label { get; set; }

    [JsonProperty("incomplete", NullValueHandling = NullValueHandling.Ignore)]
    public bool? Incomplete { get; set; }

    [JsonProperty("configurationError", NullValueHandling = NullValueHandling.Ignore)]
    public string ConfigurationError { get; set; }
}
