using Newtonsoft.Json;

namespace Morph.Server.Dto.Boards;

/// <summary>
/// An issue type of a space.
/// </summary>
public class IssueTypeDto
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("label")]
    public string Label { get; set; }

    [JsonProperty("icon")]
    public string Icon { get; set; }
}
