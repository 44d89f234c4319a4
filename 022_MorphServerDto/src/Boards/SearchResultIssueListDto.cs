using Newtonsoft.Json;

namespace Morph.Server.Dto.Boards;

/// <summary>
/// The issues an issue search found; HasMore tells that more matches follow.
/// </summary>
public class SearchResultIssueListDto
{
    [JsonProperty("items")]
    public List<IssueDto> Items { get; set; } = new();

    [JsonProperty("hasMore")]
    public bool HasMore { get; set; }
}
