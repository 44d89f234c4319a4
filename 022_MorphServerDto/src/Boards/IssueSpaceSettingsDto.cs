using Newtonsoft.Json;

namespace Morph.Server.Dto.Boards;

/// <summary>
/// The issue types and states of a space; eTag guards against overwriting a newer version.
/// </summary>
public class IssueSpaceSettingsDto
{
    [JsonProperty("issueTypes")]
    public IssueTypeDto[] IssueTypes { get; set; }

    [JsonProperty("issueStates")]
    public IssueStateDto[] IssueStates { get; set; }

    [JsonProperty("eTag")]
    public string eTag { get; set; }
}
