using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks;

/// <summary>
/// Group is nullable; a null path is distinct from an empty string.
/// </summary>
public class TaskGroupDto
{
    /// <summary>
    ///     Task's custom group path in the format: "group/subgroup/subgroup"
    /// </summary>
    [JsonProperty("group")]
    public string? Group { get; set; }
}
