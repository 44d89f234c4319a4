/*
 * A partition's id and name, and a list wrapper whose Values has no explicit JSON name.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public class TriggerPartitionDto
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }
}

public sealed class TriggerPartitionsListDto
{
    public TriggerPartitionDto[] Values { get; set; }
}
