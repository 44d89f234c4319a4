using Newtonsoft.Json;

namespace Morph.Server.Dto.Boards;

/// <summary>
/// One page of a space's boards, with the total count and whether more follow.
/// </summary>
public class BoardListDto
{
    [JsonProperty("items")]
    public List<BoardListItemDto> Items { get; set; } = new();

    [JsonProperty("totalItemsCount")]
    public int TotalItemsCount { get; set; }

    [JsonProperty("hasMore")]
    public bool HasMore { get; set; }
}

/// <summary>
/// The board list of the API of 596 and earlier: the boards as an array, with no total count.
/// </summary>
public class BoardListDtoV1
{
    [JsonProperty("values")]
    public BoardListItemDto[] Values { get; set; } = Array.Empty<BoardListItemDto>();

    [JsonProperty("hasMore")]
    public bool HasMore { get; set; }
}

/// <summary>
/// A board in a list: its id, name, code and the number of its open issues.
/// </summary>
public class BoardListItemDto
{
    [JsonProperty("id")]
    public Guid Id { get; set; }

    [JsonProperty("displayName")]
    public string DisplayName { get; set; }

    [JsonProperty("code")]
    public string Code { get; set; }

    [JsonProperty("openIssueCount")]
    public int? OpenIssueCount { get; set; }
}
