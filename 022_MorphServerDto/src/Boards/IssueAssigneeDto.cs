using Newtonsoft.Json;

namespace Morph.Server.Dto.Boards;

/// <summary>
/// The user an issue is assigned to; IsMissingOrInvalid tells that the user no longer resolves.
/// </summary>
public class IssueAssigneeDto
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("userName")]
    public string UserName { get; set; }

    [JsonProperty("isMissingOrInvalid")]
    public bool IsMissingOrInvalid { get; set; }
}
