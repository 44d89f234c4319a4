/*
 * Holds one mapped drive row: the drive, its UNC resource and any error text.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Admin.RunAsAccounts;

public sealed class DashboardMappedDriveItemDto
{
    [JsonProperty("drive")]
    public string Drive { get; set; }

    [JsonProperty("resourceUnc")]
    public string ResourceUnc { get; set; }

    [JsonProperty("error")]
    public string Error { get; set; }
}
