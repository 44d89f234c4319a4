/*
 * Forwards Serilog log events to the dispatcher's log receiver over RPC. If converting an event to
 * a DTO fails, the event is dropped silently, while RPC failures propagate to the caller.
 */
using Microsoft.Extensions.Options;
using Morph.Agent.Interfaces;
using Morph.Agent.Model;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;
using Morph.AgentContracts.RPCContracts.Dispatcher;
using Serilog.Events;
using System;
using System.Threading.Tasks;
using ProtoBuf.Grpc;
using Morph.Agent.ServicesProxy;


namespace Morph.Agent.Services;

internal class AgentLogEventReportingService : IAgentLogEventReportingService
{
  private readonly IOptions<AgentStartupParameters> _agentStartupParameters;
  private readonly IDispatcherRPCServicesProxyPool  _dispatherRpcClientsPool;


  public AgentLogEventReportingService(IOptions<AgentStartupParameters> agentStartupParameters,
                                       IDispatcherRPCServicesProxyPool  dispatherRpcClientsPool)
  {
    _agentStartupParameters = agentStartupParameters;
    _dispatherRpcClientsPool = dispatherRpcClientsPool;
  }


  public async Task Report(LogEvent logEvent,
                           IFormatProvider? formatProvider = null)
  {
    // The DTO stays null when conversion throws, and the null check below then skips sending.
    var logEventDto = default(Morph.AgentContracts.RPCModels.LogEvents.SerilogLogEventDto);
    try
    {
      logEventDto = SerilogLogEventDtoBuilder.ToDto(logEvent, formatProvider);
    }
    catch (Exception)
    {
    }

    if (logEventDto is not null)
    {
      // A controller client is fetched from the pool for each event.
      var client = _dispatherRpcClientsPool.Get<IAgentLogEventReceiverRPCController>();
      // No call context or cancellation token is passed, so the call cannot be cancelled from
      // here.
      await client.ReportLogEvent(logEventDto);
    }
  }
}
