/*
 * Takes the same rule and context pair as IAgentMemoryRuleHandler, with separate entry points for
 * triggering and release.
 */
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.ServerSettings;

namespace Morph.Server.BusinessLogic.ComputingAgents;

public interface IAgentsWorkloadManagementService
{
    Task ProcessTriggering(WorkerMemoryLimitRule rule, AgentMemoryRuleContext agentMemoryRuleContext);
    Task ProcessRelease(WorkerMemoryLimitRule rule, AgentMemoryRuleContext agentMemoryRuleContext);
}
