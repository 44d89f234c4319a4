/*
 * Converts run-session events and run-session provider events to DTOs and sends each one to the
 * dispatcher's run-session reporting controller. Every call fetches the controller from the pool,
 * and exceptions from either the conversion or the RPC call propagate to the caller. Unlike the
 * log reporter, nothing is swallowed.
 */
using Microsoft.Extensions.Options;
using Morph.Agent.Interfaces;
using Morph.Agent.Model;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.AgentContracts.RPCContracts.Dispatcher;
using Morph.Agent.ServicesProxy;
using ProtoBuf.Grpc;
using System;
using System.Threading.Tasks;


namespace Morph.Agent.Services;

internal class AgentRunSessionStateReporingService : IAgentRunSessionStateReporingService
{
  private readonly IOptions<AgentStartupParameters> agentStartupParameters;
  private readonly IDispatcherRPCServicesProxyPool  agentDispatherRPCClientsPool;

  public AgentRunSessionStateReporingService(IOptions<AgentStartupParameters> agentStartupParameters,
                                             IDispatcherRPCServicesProxyPool  agentDispatherRPCClientsPool)
  {
    this.agentStartupParameters     = agentStartupParameters;
    this.agentDispatherRPCClientsPool = agentDispatherRPCClientsPool;
  }


  /// <summary>
  /// Per-session events go to the controller's Report method.
  /// </summary>
  public async Task Report(RunSessionEvent runSessionEvent)
  {
    var dto    = RunSessionEventDtoBuilder.ToDto(runSessionEvent);
    var client = agentDispatherRPCClientsPool.Get<IAgentDispatcherRunSessionReportingRPCController>();
    await client.Report(dto);
  }


  /// <summary>
  /// Provider-level events use a separate DTO builder and go to ReportProviderEvent on the same
  /// controller.
  /// </summary>
  public async Task Report(RunSessionProviderEvent runSessionProviderEvent)
  {
    var dto    = RunSessionProviderEventDtoBuilder.ToDto(runSessionProviderEvent);
    var client = agentDispatherRPCClientsPool.Get<IAgentDispatcherRunSessionReportingRPCController>();
    await client.ReportProviderEvent(dto);
  }
}
