/*
 * Shared base for listener trigger create and update requests: a filter typed by the listener kind
 * and an optional delay before firing.
 */
using Newtonsoft.Json;
using RunTimeLimitDto = Morph.Server.Dto.V1.Tasks.RunTimeLimit;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public abstract class CreateListenerTriggerRequestBaseDto<TFilter> : CreateTriggerRequestBaseDto
    where TFilter : ListenerFilterBaseDto
{
    [JsonProperty("filter")]
    public TFilter? Filter { get; set; }

    [JsonProperty("delayBeforeFiring")]
    public RunTimeLimitDto.TaskTimeSpanDto? DelayBeforeFiring { get; set; }
}
