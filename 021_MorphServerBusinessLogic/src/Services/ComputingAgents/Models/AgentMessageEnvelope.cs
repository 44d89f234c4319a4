using Microsoft.FSharp.Core;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents.Models;

/// <summary>
/// A message of an agent as the server routes it: the agent's instance id, the message, and the agent itself where
/// the orchestrator knows it (None otherwise).
/// </summary>
public sealed class AgentMessageEnvelope<TMessage>
{
    public AgentMessageEnvelope(Guid agentInstanceId, TMessage message, FSharpOption<IComputingAgent> agent)
    {
        AgentInstanceId = agentInstanceId;
        Message = message;
        Agent = agent;
    }

    public Guid AgentInstanceId { get; }

    public TMessage Message { get; }

    public FSharpOption<IComputingAgent> Agent { get; }
}
