/*
 * Describes one run-as account on the dashboard: its id, name, Windows account, spaces, type,
 * agent, memory limit, troubleshooting data and mapped drives.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Admin.RunAsAccounts;

public sealed class DashboardRunAsAccountItemDto
{
    [JsonProperty("runAsAccountId")]
    public Guid RunAsAccountId { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("windowsAccount")]
    public string WindowsAccount { get; set; }

    [JsonProperty("spaces")]
    public List<string> Spaces { get; set; } = new List<string>();

    [JsonProperty("type")]
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter), true)]
    public RunAsAccountTypeDto Type { get; set; }

    [JsonProperty("agentDetails")]
    public DashboardComputingAgentItemDto AgentDetails { get; set; }

    [JsonProperty("memoryLimit")]
    public MemoryLimitDto MemoryLimit { get; set; }

    [JsonProperty("troubleshooting")]
    public TroubleshootingDto Troubleshooting { get; set; }

    [JsonProperty("mappedDrives")]
    public List<DashboardMappedDriveItemDto> MappedDrives { get; set; } = new List<DashboardMappedDriveItemDto>();
}
