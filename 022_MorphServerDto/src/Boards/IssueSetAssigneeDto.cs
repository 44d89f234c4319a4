using Newtonsoft.Json;

namespace Morph.Server.Dto.Boards;

/// <summary>
/// Who to assign an issue to: a user id or a user name (the id wins when both are set); neither means nobody.
/// </summary>
public class IssueSetAssigneeDto
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("userName")]
    public string UserName { get; set; }
}
