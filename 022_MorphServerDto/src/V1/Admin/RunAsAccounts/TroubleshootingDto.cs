using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Admin.RunAsAccounts;

/// <summary>
/// Troubleshooting settings of a worker: whether it is recycled automatically, and every how many hours.
/// </summary>
public sealed class TroubleshootingDto
{
    [JsonProperty("isAutoRecycleEnabled")]
    public bool IsAutoRecycleEnabled { get; set; }

    [JsonProperty("autoRecycleIntervalHours")]
    public int? AutoRecycleIntervalHours { get; set; }
}
