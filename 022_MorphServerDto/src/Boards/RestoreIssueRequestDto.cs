using Newtonsoft.Json;

namespace Morph.Server.Dto.Boards;

/// <summary>
/// Restores archived or pending issues, optionally onto another board.
/// </summary>
public class RestoreIssueRequestDto
{
    [JsonProperty("issueIds")]
    public Guid[] IssueIds { get; set; }

    [JsonProperty("targetBoardId")]
    public Guid? TargetBoardId { get; set; }
}
