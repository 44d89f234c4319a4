/*
 * Sends one hosted executor message envelope outward, asynchronously.
 */
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.BusinessLogic.Services.Triggers;

public interface IAgentTriggerHostOutboundMessageService
{
    Task SendMessageAsync(HostedExecutorMessageEnvelope hostedExecutorMessageEnvelope);
}
