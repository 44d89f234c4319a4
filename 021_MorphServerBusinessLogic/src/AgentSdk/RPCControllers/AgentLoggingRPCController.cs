using Morph.AgentContracts.Grpc.Context;
using Morph.AgentContracts.RPCContracts.Dispatcher;
using Morph.AgentContracts.RPCModels;
using Morph.AgentContracts.RPCModels.LogEvents;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic.Interfaces;
using ProtoBuf.Grpc;

namespace Morph.Server.BusinessLogic.AgentSdk.RPCControllers;

/// <summary>
/// RPC endpoint that computing agents call to report logging
/// events to the server.
/// </summary>
public class AgentLoggingRPCController
  : IAgentLogEventReceiverRPCController
{
  private readonly IAgentsOrchestrator _agentsOrchestrator;
  private readonly IAgentSerilogLogEventRoutingService _agentSerilogLogEventRoutingService;

  /// <summary>
  /// Initializes a new instance of the <see cref="AgentLoggingRPCController"/> class.
  /// </summary>
  /// <param name="agentsOrchestrator">The orchestrator of active agents.</param>
  /// <param name="agentSerilogLogEventRoutingService">
  /// The routing service for Serilog log events coming in from computing agents.</param>
  public AgentLoggingRPCController(
    IAgentsOrchestrator agentsOrchestrator,
    IAgentSerilogLogEventRoutingService agentSerilogLogEventRoutingService)
  {
    _agentsOrchestrator = agentsOrchestrator;
    _agentSerilogLogEventRoutingService = agentSerilogLogEventRoutingService;
  }

  /// <inheritdoc />
  public Task ReportLogEvent(SerilogLogEventDto logEventDto, CallContext context = default)
  {
    // The owner is the calling agent, taken from the call context rather than from the log event.
    var ownerId = AgentContextAccessor.GetRequiredAgentId();

    // The lookup result is not checked. When no agent is found, the event is still wrapped and
    // routed with whatever computingAgent holds after the call.
    _agentsOrchestrator.TryFindAgent(ownerId, out var computingAgent);

    var envelop = new AgentMessageEnvelope<SerilogLogEventDto>(
      ownerId,
      logEventDto,
      computingAgent.SomeIfNotNull());

    // The event is only handed to the routing service; nothing here waits for it to be written.
    _agentSerilogLogEventRoutingService.Enqueue(envelop);

    return Task.CompletedTask;
  }
}
