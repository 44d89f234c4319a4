/*
 * Listener filter for fake triggers with one checkable string precondition field.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public sealed class FakeListenerFilterDto : ListenerFilterBaseDto
{
    [JsonProperty("preconditionString1")]
    public FilterFieldDataDto<string>? PreconditionString1 { get; set; }
}
