/*
 * Bridges the failed-computations manager with the event bus in both directions. Incoming task,
 * workflow and space events become processing or dismissal calls on the manager, and the manager's
 * own appeared and disappeared events are forwarded to the notifications service. The forwarding
 * is wired once in the constructor and works independently of the queue, while HandleAsync runs
 * synchronously for each queued event and always returns a completed task.
 */
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.ComputationServices;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.EventBusHandlers
{
    public sealed class FailedComputationSessionsServiceEventHub : QueuedSingleEventHandlerBase<EventBase>
    {
        private readonly IFailedComputationsManager _failedComputationsManager;
        private readonly INotificationsService _notificationsService;

        public FailedComputationSessionsServiceEventHub(IMailboxQueue<EventBase> queue, IServerLogger directLogger, IEventBusService eventBus, IFailedComputationsManager failedComputationsManager, INotificationsService notificationsService) : base(queue, directLogger, eventBus)
        {
            _failedComputationsManager = failedComputationsManager;
            _notificationsService = notificationsService;
            // From here on, the two handlers below run whenever the manager raises these events,
            // not through the event queue.
            _failedComputationsManager.FailedComputationAppeared += FailedComputationsManagerOnFailedComputationAppeared;
            _failedComputationsManager.FailedComputationDisappeared += FailedComputationsManagerOnFailedComputationDisappeared;
        }

        private void FailedComputationsManagerOnFailedComputationDisappeared(object? sender, FailedComputationDisappearedEventArgs e)
        {
            _notificationsService.FailedComputationsDisappeared(e.FailedComputations);
        }

        private void FailedComputationsManagerOnFailedComputationAppeared(object? sender, FailedComputationAppearedEventArgs e)
        {
            _notificationsService.FailedComputationAppeared(e.FailedComputation);
        }

        public override Task HandleAsync(EventBase message)
        {
            switch (message)
            {
                case WorkflowErrorDismissedEvent @event:
                    _failedComputationsManager.DismissByComputationId(@event.Space.Name, @event.WorkflowSessionId);
                    break;
                // Only finished computations whose source is a regular task are processed; any
                // other ComputationFinishedEvent matches no case and is ignored.
                case ComputationFinishedEvent { EventSource.IsRegularTask: true} @event:
                    _failedComputationsManager.Process(@event);
                    break;
                // Updating or deleting a task dismisses its recorded failures by space name and
                // task id, the same call for both.
                case TaskUpdatedEvent @event:
                    _failedComputationsManager.DismissByTask(@event.Space.Name, @event.TaskId);
                    break;
                case TaskDeletedEvent @event:
                    _failedComputationsManager.DismissByTask(@event.Space.Name, @event.TaskId);
                    break;
                // A triggered task is dismissed with its initiator context passed along as well.
                case TaskTriggeredEvent @event:
                    _failedComputationsManager.DismissByTaskWithInitiator(@event.Space.Name, @event.TaskId, @event.InitiatorContext);
                    break;
                case SpaceDisappearedEvent @event:
                    _failedComputationsManager.DismissAllSpace(@event.SpaceName);
                    break;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Lists the same six event types the switch handles.
        /// </summary>
        public override Type[] KnownMessageTypes => new[]
        {
            typeof(ComputationFinishedEvent),
            typeof(TaskUpdatedEvent),
            typeof(TaskDeletedEvent),
            typeof(TaskTriggeredEvent),
            typeof(WorkflowErrorDismissedEvent),
            typeof(SpaceDisappearedEvent)
        };
    }
}
