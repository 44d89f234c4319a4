/*
 * Generic base for poller triggers, adding connector, polling interval, filter and status to the
 * shared trigger fields and fixing TriggerKind to Poller; a null filter is left out of the JSON,
 * and subclasses choose the filter type and TriggerType.
 */
using System.ComponentModel.DataAnnotations;

using Morph.Server.Dto.V1.Tasks.RunTimeLimit;

using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public abstract class PollerTriggerDto<TFilter> : TriggerBaseDto where TFilter : PollerFilterBaseDto
{
    [JsonProperty("connector")]
    public PollerConnectorDto Connector { get; set; }

    [JsonProperty("pollingInterval")]
    public TaskTimeSpanDto PollingInterval { get; set; }

    [JsonProperty("filter", NullValueHandling = NullValueHandling.Ignore)]
    public TFilter Filter { get; set; }

    [JsonProperty("status")]
    public PollerStatusDto Status { get; set; }

    public override TriggerKindDto TriggerKind => TriggerKindDto.Poller;
}
