using Newtonsoft.Json;

namespace Morph.Server.Dto.Boards;

/// <summary>
/// Sets the system state (active, archived, snoozed) of several issues at once.
/// </summary>
public class SetIssueSystemStateRequestDto
{
    [JsonProperty("systemState")]
    public IssueSystemStateDto SystemState { get; set; }

    [JsonProperty("issueIds")]
    public Guid[] IssueIds { get; set; }
}
