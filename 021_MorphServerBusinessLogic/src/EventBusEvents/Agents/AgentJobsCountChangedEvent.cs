/*
 * Event payload pairing a computing agent with its job count, both fixed at construction and
 * exposed read-only.
 */
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.FSLogic.Events;

namespace Morph.Server.BusinessLogic.EventBusEvents.Agents;

public sealed class AgentJobsCountChangedEvent : AgentsEventBase
{
    public IComputingAgent ComputingAgent { get; }
    public int JobsCount { get; }

    public AgentJobsCountChangedEvent(IComputingAgent computingAgent, int jobsCount)
    {
        ComputingAgent = computingAgent;
        JobsCount = jobsCount;
    }
}
