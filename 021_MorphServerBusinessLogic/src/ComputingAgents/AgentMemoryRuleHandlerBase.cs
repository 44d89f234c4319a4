/*
 * Adapts the untyped handler interface to handlers written for a single rule subtype. Each public
 * entry point casts the incoming rule to TRule and awaits the matching abstract method that the
 * subclass implements.
 */
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.ServerSettings;

namespace Morph.Server.BusinessLogic.ComputingAgents;

public abstract class AgentMemoryRuleHandlerBase<TRule> : IAgentMemoryRuleHandler
    where TRule: WorkerMemoryLimitRule
{
    public async Task HandleTriggering(WorkerMemoryLimitRule rule, AgentMemoryRuleContext memoryRuleHandlingContext)
    {
        // This is a direct cast, so a rule that is not a TRule raises InvalidCastException instead
        // of being skipped. HandleRelease below behaves the same way.
        await HandleTriggeringInternal((TRule)rule, memoryRuleHandlingContext).ConfigureAwait(false);
    }

    public async Task HandleRelease(WorkerMemoryLimitRule rule, AgentMemoryRuleContext memoryRuleHandlingContext)
    {
        await HandleReleaseInternal((TRule)rule, memoryRuleHandlingContext).ConfigureAwait(false);
    }

    protected abstract Task HandleTriggeringInternal(TRule rule, AgentMemoryRuleContext memoryRuleHandlingContext);

    protected abstract Task HandleReleaseInternal(TRule rule, AgentMemoryRuleContext memoryRuleHandlingContext);
}
