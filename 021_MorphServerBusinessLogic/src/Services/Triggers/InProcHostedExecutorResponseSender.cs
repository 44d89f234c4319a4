/*
 * Delivers hosted-executor response envelopes in process by handing them straight to the
 * coordinator router, with no queue or network hop in between.
 */
namespace Morph.Server.BusinessLogic.Services.Triggers;

using System.Threading.Tasks;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Triggers;

public class InProcHostedExecutorResponseSender : IHostedExecutorResponseSender
{
	private ITriggerHostToCoordinatorRouter triggerHostToCoordinatorRouter;

	public InProcHostedExecutorResponseSender(ITriggerHostToCoordinatorRouter triggerHostToCoordinatorRouter)
	{
		this.triggerHostToCoordinatorRouter = triggerHostToCoordinatorRouter;
	}

	public Task SendMessageAsync(HostedExecutorMessageEnvelope message)
	{
		// Routing runs synchronously. The returned task is already complete, so any exception is
		// thrown directly instead of through the task.
		triggerHostToCoordinatorRouter.ReceiveAndRouteMessage(message);
		return Task.CompletedTask;
	}
}
