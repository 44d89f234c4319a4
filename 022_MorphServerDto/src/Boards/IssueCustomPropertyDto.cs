using Newtonsoft.Json;

namespace Morph.Server.Dto.Boards;

/// <summary>
/// A custom property value of an issue; Type says which value field applies ("Text").
/// </summary>
public class IssueCustomPropertyDto
{
    [JsonProperty("type")]
    public string Type { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("text")]
    public string Text { get; set; }
}
