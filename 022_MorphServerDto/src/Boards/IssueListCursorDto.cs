using Newtonsoft.Json;

namespace Morph.Server.Dto.Boards;

/// <summary>
/// One page of issues with the cursors of the pages before and after it (null at either end).
/// </summary>
public class IssueListCursorDto
{
    [JsonProperty("items")]
    public List<IssueDto> Items { get; set; } = new();

    [JsonProperty("nextCursor")]
    public string NextCursor { get; set; }

    [JsonProperty("previousCursor")]
    public string PreviousCursor { get; set; }
}
