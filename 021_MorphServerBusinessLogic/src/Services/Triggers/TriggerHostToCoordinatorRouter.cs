/*
 * Routes server events and hosted-executor messages to the trigger coordinators of each affected
 * space. Hosted-executor envelopes are wrapped and placed on the mailbox queue, and HandleAsync
 * later receives them alongside bus events. For each event type it picks the target spaces: one
 * named space, every space whose run-as account matches, or every space. Each chosen space goes
 * through Act, which applies the same action to both of the space's coordinators. Webhook and
 * gateway-connection events also reach the webhook processor by tenant, and a started flag decides
 * when a space that becomes operating is started on its own.
 */
namespace Morph.Server.BusinessLogic.Services.Triggers;

using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.EventBusEvents.Agents;
using Morph.Server.BusinessLogic.EventBusEvents.SpaceFeatures;
using Morph.Server.BusinessLogic.Services.FileMonitorService;
using Morph.Server.BusinessLogic.Services.RealtimeWebhooks;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.Triggers;
using Morph.Server.FSLogic.Triggers;
using Morph.Server.FSLogic.Models.ServerSettings;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Services;

public class TriggerHostToCoordinatorRouter : QueuedSingleEventHandlerBase<EventBase>, ITriggerHostToCoordinatorRouter, IStopOnServerShutdown
{
	public TriggerHostToCoordinatorRouter(
		ISpaceTasksService spaceTasksService,
		IFileMonitorServiceManager fileMonitorServiceManager,
		ISpacesService spacesService,
		IMailboxQueue<EventBase> queue,
		IServerLogger directLogger,
		IEventBusService eventBus,
		ITriggerWebhookProcessor triggerWebhookProcessor)
		: base(queue, directLogger, eventBus)
	{
		this.spaceTasksService = spaceTasksService;
		this.fileMonitorServiceManager = fileMonitorServiceManager;
		this.spacesService = spacesService;
		this.triggerWebhookProcessor = triggerWebhookProcessor;
		// The same queue instance is given to the base constructor and kept here, so
		// ReceiveAndRouteMessage can add work to the queue that feeds HandleAsync.
		this._mailboxQueue = queue;
	}

	public void ReceiveAndRouteMessage(HostedExecutorMessageEnvelope message)
	{
		// The envelope is queued rather than routed on the caller's path. The wrapper type is what
		// the first case in HandleAsync matches on.
		this._mailboxQueue.Enqueue(new InternalServiceMessage<HostedExecutorMessageEnvelope>(message));
	}

	public override async Task HandleAsync(EventBase message)
	{
		switch (message)
		{
			case InternalServiceMessage<HostedExecutorMessageEnvelope> m:
				// The target space comes from the executor id's normalized space name carried in
				// the envelope, not from a separate field on the message.
				await this.Act(m.Payload.HostedExecutorId.SpaceNameNormalized, async f => await f.EnqueueHostedExecutorMessageAsync(m.Payload));
				break;

			// The guard compares only the run-as account id. For example, an old id of A and a new
			// id of A fails the guard; no other case matches, so the change is ignored here.
			case SpaceConfigurationChangedEvent m when m.New.SpaceSecurity.RunAsAccountRef.Id != m.Old.SpaceSecurity.RunAsAccountRef.Id:
				var initiateRoamingReason = InitiateHandoverReason.NewByRunAsAccountId(m.Old.SpaceSecurity.RunAsAccountRef.Id, m.New.SpaceSecurity.RunAsAccountRef.Id);
				await this.Act(m.SpaceName, async f => await f.InitiateHandoverAsync(initiateRoamingReason));
				break;

			case RunAsAccountRecycledEvent m:
				var initiateRoamingReason2 = InitiateHandoverReason.NewByAgentInstanceId(m.OldAgentInstanceId, m.NewAgentInstanceId);
				// ToArray takes the matching spaces before the loop's awaits begin. With three
				// spaces where two use the recycled account, Act runs twice, and each call can
				// reach up to two coordinators.
				var spaces = this.spacesService.Spaces.Where(x => Equals(x.SpaceSecurity.RunAsAccountRef.Id, m.RunAsAccountSettings.RunAsAccountId)).ToArray();

				foreach (var space in spaces)
				{
					await this.Act(space.Name, async f => await f.InitiateHandoverAsync(initiateRoamingReason2));
				}

				break;

			case RunAsAccountRestartedEvent m:
				// A restart keeps the same account id. So the reason carries that one id, while
				// the recycle case carries old and new agent instance ids.
				var restartReason = InitiateHandoverReason.NewSameRunAsAccountId(m.RunAsAccountSettings.RunAsAccountId);
				var spaces2 = this.spacesService.Spaces.Where(x => Equals(x.SpaceSecurity.RunAsAccountRef.Id, m.RunAsAccountSettings.RunAsAccountId)).ToArray();

				foreach (var space in spaces2)
				{
					await this.Act(space.Name, async f => await f.InitiateHandoverAsync(restartReason));
				}
				break;

			// Only a Running to Failed transition matches. Running to any other status, or Failed
			// reached from another status, falls through the switch and is ignored.
			case AgentStatusChangedEvent { PrevStatus: Services.ComputingAgents.Models.AgentStatus.Running, NewStatus: Services.ComputingAgents.Models.AgentStatus.Failed } m:
				var spaces3 = this.spacesService.Spaces.Where(x => Equals(x.SpaceSecurity.RunAsAccountRef.Id, m.ComputingAgent.RunAsAccountId)).ToArray();

				foreach (var space in spaces3)
				{
					await this.Act(space.Name, async f => await f.EnqueueWorkerFailed(m.ComputingAgent.AgentInstanceId));
				}
				break;

			case ScheduledTaskTimeHasComeEvent m:
				// The event's SpaceId is passed to Act as the space key, where other cases pass a
				// space name.
				await this.Act(m.SpaceId, async f => await f.EnqueueEvent(m));
				break;

			case TaskTriggerCreatedEvent m:
				await this.Act(m.Space.Name, async f => await f.EnqueueEvent(m));
				break;

			case TaskTriggerUpdatedEvent m:
				await this.Act(m.Space.Name, async f => await f.EnqueueEvent(m));
				break;

			case WebhookConfigurationChangedEvent m:
				{
					// Configuration-wide events have no single owning space, so they are broadcast
					// to every space known at this moment.
					var allSpaces = this.spacesService.Spaces.ToArray();
					foreach (var space in allSpaces)
					{
						await this.Act(space.Name, async f => await f.EnqueueEvent(m));
					}
				}
				break;

			case GatewayHardReconnectOccuredEvent m:
				{
					var allSpaces = this.spacesService.Spaces.ToArray();
					foreach (var space in allSpaces)
					{
						await this.Act(space.Name, async f => await f.EnqueueEvent(m));
					}

					// Process any pending messages that arrived while disconnected
					this.Pipe.LogDebug($"Processing trigger webhooks with pending messages after gateway reconnect for tenant {m.TenantId}");
					// The pending-message pass runs only after every space has been given the
					// reconnect event.
					await this.triggerWebhookProcessor.HandleAsync(new TriggerWebhookServiceMessage.TriggerAllWithPendingMessages(m.TenantId));
				}
				break;

			case GatewaySignalRConnectedEvent m:
				{
					// Process any pending messages that arrived while disconnected
					this.Pipe.LogDebug($"Processing trigger webhooks with pending messages after SignalR connected for tenant {m.TenantId}");
					// A SignalR connection does not notify any space; it only starts the
					// pending-message pass for the tenant.
					await this.triggerWebhookProcessor.HandleAsync(new TriggerWebhookServiceMessage.TriggerAllWithPendingMessages(m.TenantId));
				}
				break;

			case GatewayPushTriggerNotificationEvent m:
				{
					var allSpaces = this.spacesService.Spaces.ToArray();
					foreach (var space in allSpaces)
					{
						await Act(space.Name, async f => await f.EnqueueEvent(m));
					}
				}
				break;

			case GatewayPushTriggerNotificationFailureEvent m:
				{
					var allSpaces = this.spacesService.Spaces.ToArray();
					foreach (var space in allSpaces)
					{
						await Act(space.Name, async f => await f.EnqueueEvent(m));
					}
				}
				break;

			case GatewayEndpointDeletedEvent m:
				{
					var allSpaces = this.spacesService.Spaces.ToArray();
					foreach (var space in allSpaces)
					{
						await Act(space.Name, async f => await f.EnqueueEvent(m));
					}
				}
				break;

			case GatewayConfigurationChanged m:
				{
					var allSpaces = this.spacesService.Spaces.ToArray();
					foreach (var space in allSpaces)
					{
						await Act(space.Name, async f => await f.EnqueueEvent(m));
					}
				}
				break;

			case TriggerWebhookReceivedEvent m:
				{
					// Route trigger webhook events directly to the webhook processor (no space needed)
					this.Pipe.LogDebug($"TriggerWebhookReceivedEvent received - TenantId: {m.TenantId}, EndpointId: {m.EndpointId}");
					// Only the tenant and endpoint ids are forwarded; the processor is awaited
					// here before the success line is logged.
					await this.triggerWebhookProcessor.HandleAsync(new TriggerWebhookServiceMessage.TriggerWebhookMessageAppeared(m.TenantId, m.EndpointId));

					this.Pipe.LogDebug($"TriggerWebhookReceivedEvent routed to processor successfully - EndpointId: {m.EndpointId}");
				}
				break;

			case ServerStartedEvent:
				// The flag is set before the spaces are started. Feature-state changes handled
				// after this point can then start a single space; earlier ones are skipped, since
				// this loop starts all spaces.
				this._isStarted = true;
				Pipe.LogDebug("Handle ServerStarted for triggers");
				var spaces4 = this.spacesService.Spaces.ToArray();
				foreach (var space in spaces4)
				{
					await this.Act(space.Name, async f => await f.StartProcessingAsync());
				}
				break;

			// Only a change from not operating to operating matches, and only once the server has
			// started. Other transitions, or any before the start, fall through unhandled.
			case SpaceTasksFeatureStateChanged m when this._isStarted && !m.PrevState.IsOperating && m.NewState.IsOperating:
				Pipe.LogDebug($"Trigger feature state changed to Activated for space {m.SpaceName}");
				await this.Act(m.SpaceName, async f => await f.StartProcessingAsync());
				break;
		}
	}

	/// <summary>
	/// Runs the action against the space's task-trigger coordinator, then against its file-monitor
	/// coordinator; a space with neither is silently skipped. Each call is wrapped in its own
	/// try/catch, so a failure in one is logged and neither the other call nor any remaining
	/// spaces in a loop are skipped.
	/// </summary>
	private async Task Act(string spaceName, Func<ITriggerCoordinator, Task> funct)
	{
		// The task-trigger call and the file-monitor call sit in separate try blocks, so an
		// exception from the first does not stop the second.
		try
		{
			// trigger host
			var taskFeature = this.spaceTasksService.TryGetComposedServerTaskFeature(spaceName);
			// The lookup returns an F# option. None means this space has no composed task feature,
			// and the first coordinator is skipped.
			if (OptionExt.IsSome(taskFeature))
			{
				var tf = taskFeature.Value;
				await funct(tf.TriggersCoordinator).ConfigureAwait(false);
			}
		}
		catch (Exception ex)
		{
			Pipe.LogException(ex, $"Error while routing trigger for space {spaceName}");
		}

		// This block runs even when the task-trigger block threw or found nothing.
		try
		{
			// filemon coordinator
			var fmt = this.fileMonitorServiceManager.TryGetTriggerCoordinator(spaceName);
			if (OptionExt.IsSome(fmt))
			{
				await funct(fmt.Value).ConfigureAwait(false);
			}
		}
		catch (Exception ex)
		{
			Pipe.LogException(ex, $"Error while routing file monitor trigger for space {spaceName}");
		}
	}

	/// <summary>
	/// Lists the bus event types this handler declares. A new array is built on each read. The
	/// internal envelope wrapper is absent because it enters through ReceiveAndRouteMessage.
	/// </summary>
	public override Type[] KnownMessageTypes => new[]
	{
		typeof(SpaceConfigurationChangedEvent),
		typeof(RunAsAccountRecycledEvent),
		typeof(RunAsAccountRestartedEvent),
		typeof(AgentStatusChangedEvent),
		typeof(ScheduledTaskTimeHasComeEvent),
		typeof(TaskTriggerCreatedEvent),
		typeof(TaskTriggerUpdatedEvent),
		typeof(ServerStartedEvent),
		typeof(SpaceTasksFeatureStateChanged),
		typeof(WebhookConfigurationChangedEvent),
		typeof(TriggerWebhookReceivedEvent),
		typeof(GatewayHardReconnectOccuredEvent),
		typeof(GatewaySignalRConnectedEvent),
		typeof(GatewayPushTriggerNotificationEvent),
		typeof(GatewayPushTriggerNotificationFailureEvent),
		typeof(GatewayEndpointDeletedEvent),
		typeof(GatewayConfigurationChanged),
	};

	private readonly ISpaceTasksService spaceTasksService;
	private readonly IFileMonitorServiceManager fileMonitorServiceManager;
	private readonly ISpacesService spacesService;
	private readonly ITriggerWebhookProcessor triggerWebhookProcessor;
	private readonly IMailboxQueue<EventBase> _mailboxQueue;

	/// <summary>
	/// Written and read only in HandleAsync. It stays false until the server-started event is
	/// handled.
	/// </summary>
	private bool _isStarted = false;
}
