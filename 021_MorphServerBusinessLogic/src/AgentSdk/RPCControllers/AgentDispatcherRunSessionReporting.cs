using Morph.AgentContracts.Grpc.Context;
using Morph.AgentContracts.RPCContracts.Dispatcher;
using Morph.AgentContracts.RPCModels.RunSessions;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using ProtoBuf.Grpc;

namespace Morph.Server.BusinessLogic.AgentSdk.RPCControllers;

/// <summary>
/// RPC endpoint that computing agents call to report a run session converter model
/// to the server.
/// </summary>
public class AgentDispatcherRunSessionReporting
  : IAgentDispatcherRunSessionReportingRPCController
{
  private readonly IAgentsOrchestratorMailBox agentsOrchestratorMailBox;

  /// <summary>
  /// Initializes a new instance of the <see cref="AgentDispatcherRunSessionReporting"/> class.
  /// </summary>
  /// <param name="agentsOrchestratorMailBox">The agents orchestrator mail box.</param>
  /// <exception cref="ArgumentNullException">agentsOrchestratorMailBox</exception>
  public AgentDispatcherRunSessionReporting(IAgentsOrchestratorMailBox agentsOrchestratorMailBox)
  {
    this.agentsOrchestratorMailBox = agentsOrchestratorMailBox
      ?? throw new ArgumentNullException(nameof(agentsOrchestratorMailBox));
  }

  /// <inheritdoc />
  public Task Report(RunSessionEventDto runSessionEventDto, CallContext context = default)
  {
    // The agent id comes from the call context, not from the reported DTO.
    var agentId = AgentContextAccessor.GetRequiredAgentId();
    var runSessionEvent = RunSessionEventDtoBuilder.ToModel(runSessionEventDto);

    // The event is handed to the orchestrator mailbox; nothing here waits for it to be processed.
    agentsOrchestratorMailBox.Enqueue(new AgentRunSessionReportEvent(agentId, runSessionEvent));

    // Enqueue is synchronous, so a completed task is returned.
    return Task.CompletedTask;
  }

  /// <inheritdoc />
  public Task ReportProviderEvent(RunSessionProviderEventDto runSessionProviderEventDto, CallContext context = default)
  {
    // As in Report, the agent id is read from the call context.
    var agentId = AgentContextAccessor.GetRequiredAgentId();
    var runSessionEvent = RunSessionProviderEventDtoBuilder.ToModel(runSessionProviderEventDto);

    // Provider events go through the same mailbox, wrapped in their own event type.
    agentsOrchestratorMailBox.Enqueue(new AgentRunSessionProviderEvent(agentId, runSessionEvent));

    return Task.CompletedTask;
  }
}
