using Newtonsoft.Json;

namespace Morph.DataDrivers.Jira.Dto;

/// <summary>
/// One entry of the status list the Jira server returns.
/// </summary>
public class JiraIssueStatus
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }
}
