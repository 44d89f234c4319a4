using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Admin.RunAsAccounts;

/// <summary>
/// One run-as account with its settings and the state of its worker.
/// </summary>
public sealed class RunAsAccountDetailsDto
{
    [JsonProperty("runAsAccountId")]
    public Guid RunAsAccountId { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("windowsAccount")]
    public string WindowsAccount { get; set; }

    [JsonProperty("label")]
    public string Label { get; set; }

    [JsonProperty("type")]
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter), true)]
    public RunAsAccountTypeDto Type { get; set; }

    [JsonProperty("agentDetails")]
    public DashboardComputingAgentItemDto AgentDetails { get; set; }

    [JsonProperty("memoryLimit")]
    public MemoryLimitDto MemoryLimit { get; set; }

    [JsonProperty("troubleshooting")]
    public TroubleshootingDto Troubleshooting { get; set; }
}

/// <summary>
/// The spaces whose runs go to one run-as account, each with its number of tasks.
/// </summary>
public sealed class RunAsAccountSpacesListDto
{
    [JsonProperty("runAsAccountId")]
    public Guid RunAsAccountId { get; set; }

    [JsonProperty("values")]
    public RunAsAccountSpaceItemDto[] Values { get; set; } = Array.Empty<RunAsAccountSpaceItemDto>();
}

public sealed class RunAsAccountSpaceItemDto
{
    [JsonProperty("spaceName")]
    public string SpaceName { get; set; }

    [JsonProperty("spaceNameNormalized")]
    public string SpaceNameNormalized { get; set; }

    [JsonProperty("tasksCount")]
    public int TasksCount { get; set; }
}
