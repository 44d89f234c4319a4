using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.EventBusEvents.Agents
{
    /// <summary>
    /// Triggers a memory usage refresh in the memory usage hub; it carries the memory each agent reported.
    /// </summary>
    public sealed class AgentsMetricsUpdatedEvent: AgentsEventBase
    {
        public AgentsMetricsUpdatedEvent(AgentMetrics[] agentMetrics) { AgentMetrics = agentMetrics; }

        public AgentMetrics[] AgentMetrics { get; }
    }
}
