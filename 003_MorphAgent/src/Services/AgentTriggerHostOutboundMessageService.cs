/*
 * Sends messages from a hosted trigger executor to the dispatcher. The envelope is converted to
 * its DTO and, if that succeeds, passed to the triggers RPC controller.
 */
using Microsoft.Extensions.Options;
using Morph.Agent.Model;
using Morph.Agent.ServicesProxy;
using Morph.AgentContracts.RPCContracts.Dispatcher;
using Morph.CSContracts.Logging;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;
using Morph.Server.BusinessLogic.Services.Triggers;
using Morph.Server.FSLogic.Models.Triggers;
using System;
using System.Threading.Tasks;

namespace Morph.Agent.Services;

internal class AgentTriggerHostOutboundMessageService(IOptions<AgentStartupParameters> agentStartupParameters, IDispatcherRPCServicesProxyPool dispatherRpcClientsPool) : IAgentTriggerHostOutboundMessageService
{
    private readonly IOptions<AgentStartupParameters> _agentStartupParameters = agentStartupParameters;
    private readonly IDispatcherRPCServicesProxyPool _dispatherRpcClientsPool = dispatherRpcClientsPool;

    /// <summary>
    /// A conversion failure is logged and swallowed, so the message is dropped and the method
    /// completes normally. Errors from the RPC call itself are not caught and reach the caller.
    /// </summary>
    public async Task SendMessageAsync(HostedExecutorMessageEnvelope executorMessageEnvelope)
    {
        AgentContracts.RPCModels.Triggers.HostedExecutorMessageEnvelopeDto? messageEnvelopeDto = null;
        try
        {
            messageEnvelopeDto = TriggerHostedExecutorMessageEnvelopeDtoBuilder.ToDto(executorMessageEnvelope);
        }
        catch (Exception ex)
        {
            Loggers.Agent.Error(ex, "Error converting HostedExecutorMessageEnvelope to DTO");
        }

        // messageEnvelopeDto stays null only when the conversion threw, which is why no client is
        // fetched in that case.
        if (messageEnvelopeDto is not null)
        {
            var rpcClient = _dispatherRpcClientsPool.Get<ITriggersRPCController>();
            await rpcClient.ReceiveMessage(messageEnvelopeDto).ConfigureAwait(false);
        }
    }
}
