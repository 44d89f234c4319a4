using Newtonsoft.Json;

namespace Morph.Server.Dto.Boards;

/// <summary>
/// The issue list in the form older clients read (issues under "issues").
/// </summary>
[Obsolete("Legacy list form for older clients; use IssueListDto.")]
public class IssueListDtoV1
{
    [JsonProperty("issues")]
    public List<IssueDto> Issues { get; set; } = new();

    [JsonProperty("hasMore")]
    public bool HasMore { get; set; }
}
