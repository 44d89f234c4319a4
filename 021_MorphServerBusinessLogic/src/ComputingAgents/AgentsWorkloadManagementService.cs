/*
 * Fans one memory-rule event out to every registered handler. Triggering goes to HandleTriggering
 * and release to HandleRelease, one handler at a time in registration order.
 */
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.ServerSettings;

namespace Morph.Server.BusinessLogic.ComputingAgents;

public class AgentsWorkloadManagementService : IAgentsWorkloadManagementService
{
    private readonly IAgentMemoryRuleHandler[] _agentMemoryRuleHandlers;

    public AgentsWorkloadManagementService(IEnumerable<IAgentMemoryRuleHandler> agentMemoryRuleHandlers)
    {
        // Copied once, so the enumeration order at construction fixes the call order.
        _agentMemoryRuleHandlers = agentMemoryRuleHandlers.ToArray();
    }

    public async Task ProcessTriggering(WorkerMemoryLimitRule rule, AgentMemoryRuleContext agentMemoryRuleContext)
    {
        // Handlers are awaited sequentially. An exception from one handler propagates and the
        // later handlers do not run for this event.
        for (var i = 0; i < _agentMemoryRuleHandlers.Length; i++)
        {
            var agentMemoryRuleHandler = _agentMemoryRuleHandlers[i];
            await agentMemoryRuleHandler.HandleTriggering(rule, agentMemoryRuleContext).ConfigureAwait(false);
        }
    }

    public async Task ProcessRelease(WorkerMemoryLimitRule rule, AgentMemoryRuleContext agentMemoryRuleContext)
    {
        for (var i = 0; i < _agentMemoryRuleHandlers.Length; i++)
        {
            var agentMemoryRuleHandler = _agentMemoryRuleHandlers[i];
            await agentMemoryRuleHandler.HandleRelease(rule, agentMemoryRuleContext).ConfigureAwait(false);
        }
    }
}
