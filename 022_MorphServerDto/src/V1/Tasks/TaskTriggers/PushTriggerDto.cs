/*
 * Generic base for gateway push triggers, adding filter, status and authorization state and fixing
 * TriggerKind to GatewayPush; a null filter is omitted from the JSON, and subclasses supply
 * TriggerType.
 */
using System.ComponentModel.DataAnnotations;

using Morph.Server.Dto.V1.Tasks.TaskTriggers.DropboxPush;

using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public abstract class PushTriggerDto<TFilter> : TriggerBaseDto where TFilter : GatewayPushFilterBaseDto
{
    [JsonProperty("filter", NullValueHandling = NullValueHandling.Ignore)]
    public TFilter Filter { get; set; }

    [JsonProperty("status")]
    public GatewayPushTriggerStatusDto Status { get; set; }

    [JsonProperty("authorization")]
    public AuthorizationStateDto Authorization { get; set; }

    public override TriggerKindDto TriggerKind => TriggerKindDto.GatewayPush;
}
