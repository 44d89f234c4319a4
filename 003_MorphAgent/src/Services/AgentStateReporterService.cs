/*
 * Tells the dispatcher which lifecycle stage the agent has reached. Each method builds a
 * ReportAgentStageRequest around one stage-message subtype and awaits the agent-dispatcher RPC,
 * without reading any reply.
 */
using Microsoft.Extensions.Options;
using Morph.Agent.Interfaces;
using Morph.Agent.Model;
using Morph.Agent.ServicesProxy;
using Morph.AgentContracts.RPCContracts.Dispatcher;
using Morph.AgentContracts.RPCModels.Configuration;

namespace Morph.Agent.Services;
internal class AgentStateReporterService(IOptions<AgentStartupParameters> agentStartupParameters, IDispatcherRPCServicesProxyPool dispatcherProxyPool) : IAgentStateReportingService
{
    private readonly IOptions<AgentStartupParameters> agentStartupParameters = agentStartupParameters;
    private readonly IDispatcherRPCServicesProxyPool dispatcherProxyPool = dispatcherProxyPool;

    /// <summary>
    /// This sends the ReadyToInitialize stage. It completes when the RPC call returns, and any RPC
    /// failure propagates to the caller.
    /// </summary>
    public async Task ReportReadyToInitialize()
    {
        var client = dispatcherProxyPool.Get<IAgentDispatcherRPCController>();
        var stageMessage = new AgentStageReportMessageDto.ReadyToInitialize();
        var request = new ReportAgentStageRequest()
        {
            Message = stageMessage
        };
        await client.ReportAgentStage(request).ConfigureAwait(false);
    }

    /// <summary>
    /// This sends the ShuttingDown stage through the same request shape and controller as the ready
    /// report.
    /// </summary>
    public async Task ReportShuttingDown()
    {
        var client = dispatcherProxyPool.Get<IAgentDispatcherRPCController>();
        var stageMessage = new AgentStageReportMessageDto.ShuttingDown();
        var request = new ReportAgentStageRequest()
        {
            Message = stageMessage
        };
        await client.ReportAgentStage(request).ConfigureAwait(false);
    }
}
