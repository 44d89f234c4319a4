/*
 * Gateway push trigger request bases: the create base adds nothing to notes and switch, while the
 * update base also carries a typed filter.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public abstract class CreateGatewayPushTriggerRequestBaseDto<TFilter> : CreateTriggerRequestBaseDto
    where TFilter : GatewayPushFilterBaseDto
{
}

public abstract class UpdateGatewayPushTriggerRequestBaseDto<TFilter> : CreateTriggerRequestBaseDto
    where TFilter : GatewayPushFilterBaseDto
{
    [JsonProperty("filter")]
    public TFilter? Filter { get; set; }
}
