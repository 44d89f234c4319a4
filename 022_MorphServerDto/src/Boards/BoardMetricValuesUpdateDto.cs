using System;
using Morph.Server.Dto.Catalog;
using Newtonsoft.Json;

namespace Morph.Server.Dto.Boards;

/// <summary>
/// A new metric value on a board: either MetricId (a catalog metric) or SharedMemoryKey (a shared
/// memory value) is set, which tells the two kinds apart; the unset one is left out of the JSON.
/// </summary>
public class BoardMetricValuesUpdateDto
{
    [JsonProperty("metricId", NullValueHandling = NullValueHandling.Ignore)]
    public Guid? MetricId { get; set; }

    [JsonProperty("sharedMemoryKey", NullValueHandling = NullValueHandling.Ignore)]
    public string SharedMemoryKey { get; set; }

    [JsonProperty("value")]
    public CatalogComputedMetricDto Value { get; set; }
}
