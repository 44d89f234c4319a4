using Newtonsoft.Json;

namespace Morph.Server.Dto.Boards;

/// <summary>
/// A list of issues; HasMore tells that more issues follow.
/// </summary>
public class IssueListDto
{
    [JsonProperty("items")]
    public List<IssueDto> Items { get; set; } = new();

    [JsonProperty("hasMore")]
    public bool HasMore { get; set; }
}
