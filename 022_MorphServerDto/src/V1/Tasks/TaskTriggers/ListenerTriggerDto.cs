/*
 * Shared shape of listener triggers: delay before firing, typed filter and status, with the kind
 * fixed to Listener.
 */
using Newtonsoft.Json;
using RunTimeLimitDto = Morph.Server.Dto.V1.Tasks.RunTimeLimit;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public abstract class ListenerTriggerDto<TFilter> : TriggerBaseDto
    where TFilter : ListenerFilterBaseDto
{
    [JsonProperty("delayBeforeFiring")]
    public RunTimeLimitDto.TaskTimeSpanDto? DelayBeforeFiring { get; set; }

    /// <summary>
    /// A null filter is left out of the JSON instead of being written as null.
    /// </summary>
    [JsonProperty("filter", NullValueHandling = NullValueHandling.Ignore)]
    public TFilter? Filter { get; set; }

    [JsonProperty("status")]
    public ListenerStatusDto? Status { get; set; }

    public override TriggerKindDto TriggerKind => TriggerKindDto.Listener;
}
