/*
 * Accepts agent log events, each wrapped in a message envelope, through one synchronous void
 * Enqueue call.
 */
using Morph.AgentContracts.RPCModels.LogEvents;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents;

public interface IAgentSerilogLogEventRoutingService
{
    void Enqueue(AgentMessageEnvelope<SerilogLogEventDto> messageEnvelope);
}
