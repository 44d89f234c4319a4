/*
 * Handles the agent-facing dispatcher contract. WCF creates a new instance per call and allows
 * calls to run concurrently, with the orchestrator, its mailbox and the file resolver injected
 * through the constructor. A stage report is accepted only from a known agent. It is converted to
 * a stage model and queued to the orchestrator mailbox as an event rather than handled inline.
 * File-resolution requests are turned into a model tuple and answered by the resolver. Both
 * operations run their work through MapFaultsAsync from WcfBase.
 */
namespace Morph.Server.BusinessLogic.AgentSdk.RPCControllers;

using System;
using System.ServiceModel;
using System.Threading.Tasks;
using AgentContracts.RPCContracts.Dispatcher;
using AgentContracts.RPCContracts.Shared;
using Services.ComputingAgents;
using Services.ComputingAgents.Models;
using AgentContracts.Helpers;
using FSContracts.RunEnvironments;
using MethodStatics;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;
using Server.FSLogic.ComputingAgentsProviders.ApiImplementationProviders;
using Server.FSLogic.ComputingAgentsProviders.DispatcherAccess;
using Server.FSLogic.ComputingAgentsProviders.ResurrectedModels;
using XmlParsing;
[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
public class AgentDispatcherEntryPoint : WcfBase, IAgentDispatcherRPCController
{
  private readonly IAgentsOrchestratorMailBox _agentsOrchestratorMailBox;
  private readonly IServerSpaceFileResolver _serverSpaceFileResolver;
  private readonly IAgentsOrchestrator _agentsOrchestrator;
  
  
  public AgentDispatcherEntryPoint(IAgentsOrchestratorMailBox agentsOrchestratorMailBox, IServerSpaceFileResolver serverSpaceFileResolver, IAgentsOrchestrator agentsOrchestrator)
  {
    _agentsOrchestratorMailBox = agentsOrchestratorMailBox;
    _serverSpaceFileResolver = serverSpaceFileResolver;
    _agentsOrchestrator = agentsOrchestrator;
  }

  public Task<string> PingServer(string message)
  {
    // Replies "pong" for any message, which lets a caller check that the pipe connection works.
    return Task.FromResult("pong");
  }

  public async Task ReportAgentStage(Guid agentInstanceId, AgentContracts.RPCModels.Configuration.AgentStageReportMessageDto agentStageDto)
  {
    await MapFaultsAsync(async () =>
    {
      // Looking the agent up acts as a guard: an unknown instance id throws before anything is
      // queued.
      if (!_agentsOrchestrator.TryFindAgent(agentInstanceId, out var computingAgent))
      {
        throw new Exception("Host doesn't recognize this agent");
      }
      
      // A DTO that matches none of the three subtypes below leaves this null, and the event is
      // still queued carrying a null stage.
      AgentReportedStage? reportedStage = null;
      if (agentStageDto is AgentContracts.RPCModels.Configuration.AgentStageReportMessageDto.ReadyToInitialize)
      {
        reportedStage = new AgentReportedStage.ReadyToInitialize();
      }
      else if (agentStageDto is AgentContracts.RPCModels.Configuration.AgentStageReportMessageDto.ShuttingDown)
      {
        reportedStage = new AgentReportedStage.ShuttingDown();
      }
      else if (agentStageDto is AgentContracts.RPCModels.Configuration.AgentStageReportMessageDto.WaitingToComplection)
      {
        reportedStage = new AgentReportedStage.WaitingToComplection();
      }

      // The event is queued, not processed here, so the call returns once the mailbox accepts it.
      await _agentsOrchestratorMailBox
        .EnqueueAsync(
          new AgentStageReportEvent(agentInstanceId, reportedStage)
        ).ConfigureAwait(false);
    });
  }

  public async Task<string> ResolveServerFile(Guid agentInstanceId, AgentContracts.RPCModels.ResolveServerFileAsLocalFileRequestDto request)
  {
    return await MapFaultsAsync(async () =>
    {
      // The request DTO is split into initiator context, server path, session id and access mode,
      // which are passed unchanged to the resolver.
      var (initiatorContextDescriptor, serverFilePath, sessionId, serverSpaceFileAccessMode) =
        ResolveServerFileAsLocalFileRequestDtoBuilder.ToModel(request);
      return await _serverSpaceFileResolver.ResolveServerFileAsLocalFile(initiatorContextDescriptor,
        serverFilePath,
        sessionId, serverSpaceFileAccessMode).ConfigureAwait(false);
    }).ConfigureAwait(false);
  }
}
