using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Admin.DynamicLicenses;

/// <summary>
/// The seat counters of a licence pack.
/// </summary>
public sealed class LicensePackCountersDto
{
    [JsonProperty("totalCapacity")]
    public int TotalCapacity { get; set; }

    [JsonProperty("oversubscribed")]
    public int Oversubscribed { get; set; }

    [JsonProperty("assigned")]
    public int Assigned { get; set; }

    [JsonProperty("available")]
    public int Available { get; set; }
}
