/*
 * Builds the spaces dashboard payload. Each item pairs a space with its run-as account summary,
 * which can include the agent details from the RunAsAccounts DTOs. Items also carry the task
 * count, feature state and repository sharing.
 */
using Morph.Server.Dto.V1.Admin.RunAsAccounts;
using Morph.Server.Dto.V1.Spaces;

using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Admin.Spaces;

public class SpacesDashboardDto
{
    [JsonProperty("values")]
    public List<SpacesDashboardItemDto> Values { get; set; }

    /// <summary>
    /// The constructor sets Values to an empty list, so an empty dashboard serializes as [] rather
    /// than null.
    /// </summary>
    public SpacesDashboardDto() { Values = new List<SpacesDashboardItemDto>(); }
}

public class SpacesDashboardRunAsAccountInfoDto
{
    [JsonProperty("agentDetails")]
    public DashboardComputingAgentItemDto AgentDetails { get; set; }

    [JsonProperty("runAsAccountId")]
    public Guid RunAsAccountId { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }
}

public class SpacesDashboardItemDto
{
    [JsonProperty("runAsAccountInfo")]
    public SpacesDashboardRunAsAccountInfoDto RunAsAccountInfo { get; set; }

    [JsonProperty("tasksCount")]
    public int TasksCount { get; set; }

    [JsonProperty("spaceName")]
    public string SpaceName { get; set; } = string.Empty;

    [JsonProperty("spaceDescription")]
    public string SpaceDescription { get; set; } = string.Empty;

    [JsonProperty("featuresState")]
    public SpaceFeaturesStateDto FeaturesState { get; set; }

    [JsonProperty("repositorySharing")]
    public IReadOnlyCollection<string> RepositorySharing { get; set; }
}
