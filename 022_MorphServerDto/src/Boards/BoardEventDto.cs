using Newtonsoft.Json;

namespace Morph.Server.Dto.Boards;

/// <summary>
/// One board update sent to a board's listeners. Each event fills one kind of content: the whole
/// board (Snapshot), new metric and state values, or the sections to refresh; the other members stay
/// null and are left out of the JSON. LogicalClock orders the updates.
/// </summary>
public class BoardEventDto
{
    [JsonProperty("snapshot", NullValueHandling = NullValueHandling.Ignore)]
    public BoardDto Snapshot { get; set; }

    [JsonProperty("metricValues", NullValueHandling = NullValueHandling.Ignore)]
    public BoardMetricValuesUpdateDto[] MetricValues { get; set; }

    [JsonProperty("stateValues", NullValueHandling = NullValueHandling.Ignore)]
    public BoardStateValuesUpdateDto[] StateValues { get; set; }

    [JsonProperty("sectionsRefreshed", NullValueHandling = NullValueHandling.Ignore)]
    public BoardSectionRefreshedDto[] SectionsRefreshed { get; set; }

    [JsonProperty("logicalClock")]
    public long LogicalClock { get; set; }
}
