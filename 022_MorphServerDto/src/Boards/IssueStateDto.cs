using Newtonsoft.Json;

namespace Morph.Server.Dto.Boards;

/// <summary>
/// An issue state of a space.
/// </summary>
public class IssueStateDto
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("label")]
    public string Label { get; set; }

    [JsonProperty("icon")]
    public string Icon { get; set; }
}
