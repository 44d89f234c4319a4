/*
 * Fields shared by every trigger shape: id, notes, description and a switch, plus the abstract
 * kind and type that each subclass fixes. The three enums are written as camel-case strings
 * through StringEnumConverter, and kind and type have no setter here, so their values come from
 * the subclass rather than from the JSON.
 */
using Morph.Server.Dto.V1.Tasks.Schedules;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public abstract class TriggerBaseDto
{
    [JsonProperty("triggerId")]
    public string TriggerId { get; set; }

    [JsonProperty("notes")]
    public string Notes { get; set; }

    [JsonProperty("description")]
    public string Description { get; set; }

    [JsonProperty("switch")]
    [JsonConverter(typeof(StringEnumConverter), true)]
    public TriggerSwitchDto Switch { get; set; }

    [JsonProperty("triggerKind")]
    [JsonConverter(typeof(StringEnumConverter), true)]
    public abstract TriggerKindDto TriggerKind { get; }

    [JsonProperty("triggerType")]
    [JsonConverter(typeof(StringEnumConverter), true)]
    public abstract TriggerTypeDto TriggerType { get; }
}
