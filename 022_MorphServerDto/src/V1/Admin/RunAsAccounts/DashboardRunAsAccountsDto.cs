/*
 * Top-level dashboard payload: run-as accounts plus agents listed apart from any account; both
 * lists default to empty.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Admin.RunAsAccounts;

public sealed class DashboardRunAsAccountsDto
{
    [JsonProperty("runAsAccounts")]
    public List<DashboardRunAsAccountItemDto> RunAsAccounts { get; set; } = new List<DashboardRunAsAccountItemDto>();

    [JsonProperty("detachedAgents")]
    public List<DashboardComputingAgentItemDto> DetachedAgents { get; set; } = new List<DashboardComputingAgentItemDto>();
}
