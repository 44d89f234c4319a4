/*
 * Reports physical RAM as available and total byte counts plus a free-memory percentage, under
 * camelCase JSON names.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Server;

public class ComputerRamUsageDto
{

    [JsonProperty("availPhysBytes")]
    public ulong AvailPhysBytes { get; set; }

    [JsonProperty("totalPhysBytes")]
    public ulong TotalPhysBytes { get; set; }

    [JsonProperty("freePhysMemPercent")]
    public double FreePhysMemPercent { get; set; }
}
