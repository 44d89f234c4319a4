/*
 * Passes hosted-executor response envelopes on to the agent trigger host's outbound message
 * service, awaiting each send without resuming on the captured context.
 */
namespace Morph.Server.BusinessLogic.Services.Triggers;

using System.Threading.Tasks;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Triggers;

public class AgentHostedExecutorResponseSender : IHostedExecutorResponseSender
{
	private IAgentTriggerHostOutboundMessageService outboundMessageService;

	public AgentHostedExecutorResponseSender(IAgentTriggerHostOutboundMessageService outboundMessageService)
	{
		this.outboundMessageService = outboundMessageService;
	}

	public async Task SendMessageAsync(HostedExecutorMessageEnvelope message)
	{
		// The returned task completes only when the outbound send does, and any exception from the
		// send reaches the caller.
		await outboundMessageService.SendMessageAsync(message).ConfigureAwait(continueOnCapturedContext: false);
	}
}
