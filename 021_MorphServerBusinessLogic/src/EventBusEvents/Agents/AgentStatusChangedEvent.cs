/*
 * Event payload recording one status transition of a computing agent. The previous and new status
 * values are fixed at construction, and the constructor takes them in prev, new order, matching
 * AgentStatusChanged in AgentBridgeBase.
 */
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic.Events;

namespace Morph.Server.BusinessLogic.EventBusEvents.Agents;

public sealed class AgentStatusChangedEvent : AgentsEventBase
{
    public IComputingAgent ComputingAgent { get; }
    public AgentStatus PrevStatus { get; }
    public AgentStatus NewStatus { get; }

    public AgentStatusChangedEvent(IComputingAgent computingAgent, AgentStatus prevStatus, AgentStatus newStatus)
    {
        ComputingAgent = computingAgent;
        NewStatus      = newStatus;
        PrevStatus     = prevStatus;
    }
}
