/*
 * Watches agent status changes and schedules a restart when a running agent fails without warning.
 * On a Running-to-Failed transition, it checks that the failed agent is the account's current
 * instance. If so, it schedules an AgentScheduledRestartEvent through a DelayedEventEmitter, logs
 * a warning and may email the administrator. The pending restart is keyed by the run-as account
 * id, and it is cancelled if the agent reaches Running again or the account is deleted before the
 * delay ends. When the delayed event comes back through the bus, the run-as accounts manager is
 * asked to restart the failed account.
 */
using Morph.Server.BusinessLogic.EventBusEvents.Agents;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.Mail;
using Morph.Server.FSLogic.Models.Spaces;
using System;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.EventBusHandlers
{
    /// <summary>
    /// Restarts a suddenly stopped agent.
    /// </summary>
    public class AgentsWatchdogEventHub : QueuedSingleEventHandlerBase<EventBase>, IStopOnServerShutdown
    {
        /// <summary>
        /// This is a fixed wait between a failure and the restart attempt. For example, a failure
        /// stamped at T is restarted at T plus 120 seconds, unless it is cancelled first.
        /// </summary>
        private readonly TimeSpan _restartDelay = TimeSpan.FromSeconds(120);
        private readonly IEmailSender _emailSender;
        private readonly IEmailSendingSettingsResolver _emailSendingResolver;
        private readonly IRunAsAccountsManager _runAsAccountsManager;
        private readonly IInitiatorContextFactory _initiatorContextFactory;

        /// <summary>
        /// Tracks pending delayed events by a string tag. This hub always uses the run-as account
        /// id as the tag, so there is at most one pending restart per account.
        /// </summary>
        private DelayedEventEmitter _delayedEventEmitter;

        /// <summary>
        /// Creates an instance of the class.
        /// </summary>
        /// <param name="queue">Mailbox queue.</param>
        /// <param name="directLogger">Direct logger.</param>
        /// <param name="eventBus">Event bus service.</param> 
        /// <param name="emailSender">Email sender.</param>
        /// <param name="emailSendingResolver">Email sending settings resolver.</param>
        /// <param name="runAsAccountsManager">Run-As Accounts Manager.</param>
        public AgentsWatchdogEventHub(
            IMailboxQueue<EventBase> queue,
            IServerLogger directLogger,
            IEventBusService eventBus,
            IEmailSender emailSender,
            IEmailSendingSettingsResolver emailSendingResolver,
            IRunAsAccountsManager runAsAccountsManager,
            IInitiatorContextFactory initiatorContextFactory) :
            base(
                queue: queue,
                directLogger: directLogger,
                eventBus: eventBus)
        {
            _emailSender = emailSender;
            _emailSendingResolver = emailSendingResolver;
            _runAsAccountsManager = runAsAccountsManager;
            _initiatorContextFactory = initiatorContextFactory;
            // The emitter sends its events through the same event bus. Because
            // AgentScheduledRestartEvent is in KnownMessageTypes, the scheduled event comes back
            // to this hub's HandleAsync when it is due.
            _delayedEventEmitter = new DelayedEventEmitter(eventBus);
        }

        /// <summary>
        /// Executed when an event <see cref="AgentStatusChangedEvent"/> message is received.
        /// </summary>
        /// <param name="message">The message to handle.</param>
        public async Task HandleMessageAsync(AgentStatusChangedEvent message)
        {
            // Only a direct Running-to-Failed change counts as a sudden stop. A failure from any
            // other state, such as Starting, schedules nothing.
            if (message.PrevStatus is AgentStatus.Running && message.NewStatus is AgentStatus.Failed)
            {
                // A restart is scheduled only if the account is found and its current agent
                // instance is the one that failed. A failure report from an older, replaced
                // instance is ignored.
                if (_runAsAccountsManager.TryGetById(RunAsAccountRef.FromId(message.ComputingAgent.RunAsAccountId), out var runAsAccount) &&
                        runAsAccount?.AgentInstanceId == message.ComputingAgent.AgentInstanceId)
                {
                    // The restart time is computed from the event's own timestamp, not the current
                    // clock. The account id string is the tag, so later status changes or a
                    // deletion can find and cancel this restart.
                    await _delayedEventEmitter.EmitDelayedAsync(
                        @event: new AgentScheduledRestartEvent(
                            message.ComputingAgent.RunAsAccountId,
                            _restartDelay,
                            message.Timestamp.Add(_restartDelay)),
                        emitOnUtc: message.Timestamp.Add(_restartDelay),
                        userTag: message.ComputingAgent.RunAsAccountId.ToString())
                        .ConfigureAwait(false);

                    Pipe.LogWarn($"The worker '{message.ComputingAgent.DisplayName}' suddenly stopped — a restart is scheduled in {_restartDelay.TotalSeconds} seconds. Сheck the Windows Event log for Application errors.");
                    // The email is optional; if mail is not configured, the warning log entry is
                    // the only notice.
                    this.NotifyAdmin(message.ComputingAgent.DisplayName, _restartDelay);
                }
            }
            else if (
                !(message.PrevStatus is AgentStatus.Running) &&
                message.NewStatus is AgentStatus.Running)
            {
                // This is the same tag the restart was scheduled under.
                string key = message.ComputingAgent.RunAsAccountId.ToString();

                // Any change into Running from a non-Running state cancels a pending restart,
                // because the agent has come back on its own. If nothing is pending, the event
                // does nothing.
                if (_delayedEventEmitter.IsTaskPending(key))
                {
                    Pipe.LogInfo(
                        $"The worker '{message.ComputingAgent.DisplayName}' is already running. " +
                        "The scheduled restart was canceled.");

                    await _delayedEventEmitter.CancelDelayedAsync(key)
                        .ConfigureAwait(false);
                }
            }
        }

        private void NotifyAdmin(string agentDisplayName, TimeSpan restartDelay)
        {
            // When mail is not configured, the method returns without sending anything.
            if (_emailSendingResolver.IsMailConfigured)
            {
                Email email = new()
                {
                    Subject = $"TordaNix worker suddenly stopped",
                    Html = $"The worker '{agentDisplayName}' suddenly stopped — a restart is scheduled in {restartDelay.TotalSeconds} seconds.<br/> Please check the Windows Event log for Application errors."
                };

                // The email is queued, not sent inline, so a slow mail server does not hold up
                // this handler's queue.
                this._emailSender.EnqueueEmail(email);
            }
        }

        /// <inheritdoc/>
        public override async Task HandleAsync(EventBase message)
        {
            switch (message)
            {
                // All status logic, both scheduling and cancelling, is in HandleMessageAsync.
                case AgentStatusChangedEvent agentStatusChangedEvent:
                    await HandleMessageAsync(agentStatusChangedEvent)
                        .ConfigureAwait(false);
                    break;

                // The account id comes from the Old configuration, because the account no longer
                // exists.
                case RunAsAccountConfigurationDeletedEvent eventTyped:
                    string key = eventTyped.Old.RunAsAccountId.ToString();

                    // A restart still pending for a deleted account is cancelled, so no restart is
                    // attempted for an account that is gone.
                    if (_delayedEventEmitter.IsTaskPending(key))
                    {
                        Pipe.LogInfo($"The worker '{eventTyped.Old.FullVisibleName}' was deleted. " +
                            "The scheduled restart was canceled.");

                        await _delayedEventEmitter.CancelDelayedAsync(key)
                            .ConfigureAwait(false);
                    }

                    break;

                // The scheduled restart is due: the manager restarts the account's worker only if
                // it is still failed, on behalf of this hub.
                case AgentScheduledRestartEvent restart:
                    await _runAsAccountsManager.RestartFailedAccountAsync(
                            _initiatorContextFactory.ForSystemModule<AgentsWatchdogEventHub>(),
                            RunAsAccountRef.FromId(restart.RunAsAccountId))
                        .ConfigureAwait(false);
                    break;
            }
        }

        /// <inheritdoc/>
        public override System.Type[] KnownMessageTypes =>
            new[]
            {
                typeof(AgentStatusChangedEvent),
                typeof(RunAsAccountConfigurationDeletedEvent),
                typeof(AgentScheduledRestartEvent)
            };
    }

}
