/*
 * Reacts to a worker memory limit rule in two phases, triggering and release, each given the rule
 * and an agent context.
 */
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.ServerSettings;


namespace Morph.Server.BusinessLogic.ComputingAgents;

public interface IAgentMemoryRuleHandler
{
    Task HandleTriggering(WorkerMemoryLimitRule rule, AgentMemoryRuleContext agentMemoryRuleContext);
    Task HandleRelease(WorkerMemoryLimitRule rule, AgentMemoryRuleContext agentMemoryRuleContext);
}
