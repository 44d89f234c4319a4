using Newtonsoft.Json;

namespace Morph.Server.Dto.Boards;

/// <summary>
/// Forwards one issue (issueId) or several (issueIds, read when issueId is absent) to a board.
/// </summary>
public class ForwardIssueRequestDto
{
    [JsonProperty("issueId")]
    public Guid? IssueId { get; set; }

    [JsonProperty("issueIds")]
    public Guid[] IssueIds { get; set; }

    [JsonProperty("targetBoardId")]
    public Guid TargetBoardId { get; set; }
}
