using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Admin.RunAsAccounts;

/// <summary>
/// Memory limits of a worker in gigabytes: the soft limit rejects new computations, the hard limit fails running
/// ones. A null size means the limit is not set.
/// </summary>
public sealed class MemoryLimitDto
{
    [JsonProperty("softLimitEnabled")]
    public bool SoftLimitEnabled { get; set; }

    [JsonProperty("softLimitGb")]
    public decimal? SoftLimitGb { get; set; }

    [JsonProperty("hardLimitEnabled")]
    public bool HardLimitEnabled { get; set; }

    [JsonProperty("hardLimitGb")]
    public decimal? HardLimitGb { get; set; }
}
