/*
 * One filter criterion: a typed value plus whether it is switched on.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public class FilterFieldDataDto<T>
{
    [JsonProperty("value")]
    public T? Value { get; set; }

    [JsonProperty("isChecked")]
    public bool IsChecked { get; set; }
}
