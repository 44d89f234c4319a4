using Newtonsoft.Json;

namespace Morph.Server.Dto.Boards;

/// <summary>
/// Whether an issue is "Active", "Archived" or "Snoozed", with the auto-archive or revival date (UTC).
/// </summary>
public class IssueSystemStateDto
{
    [JsonProperty("type")]
    public string Type { get; set; }

    [JsonProperty("date")]
    public DateTime? Date { get; set; }

    [JsonProperty("dateTimeUTC")]
    public DateTime? DateTimeUTC { get; set; }
}
