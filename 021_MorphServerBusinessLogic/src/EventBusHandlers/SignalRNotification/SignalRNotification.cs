/*
 * Turns event-bus events into client notifications through INotificationsService.
 * UsersSessionSignalREventHub reacts to user session start and close events.
 * WebTasksDashboardSignalREventHub reacts to web-task and web-automation feature events. Each
 * calls a notification method and returns a completed task, and both also implement
 * IStopOnServerShutdown.
 */
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.EventBusHandlers.SignalRNotification;

public sealed class UsersSessionSignalREventHub : QueuedSingleEventHandlerBase<UserSessionBaseEvent>, IStopOnServerShutdown
{
    /// <summary>
    /// Receives every notification this hub raises.
    /// </summary>
    private readonly INotificationsService _notificationsService;

    public UsersSessionSignalREventHub(IMailboxQueue<UserSessionBaseEvent> queue,
                                       IServerLogger directLogger,
                                       IEventBusService eventBus,
                                       INotificationsService notificationsService)
        : base(queue, directLogger, eventBus)
    {
        _notificationsService = notificationsService;
    }

    public override Task HandleAsync(UserSessionBaseEvent message)
    {
        // The event's content is not read, so a session start and a session close produce the same
        // list-changed call.
        _notificationsService.UserSessionsListChanged();
        return Task.CompletedTask;
    }

    public override Type[] KnownMessageTypes => [typeof(UserSessionStartedEvent), typeof(UserSessionClosedEvent)];
}

public sealed class WebTasksDashboardSignalREventHub :
    QueuedSingleEventHandlerBase<EventBase>, IStopOnServerShutdown
{
    private readonly INotificationsService _notificationsService;

    public WebTasksDashboardSignalREventHub(IMailboxQueue<EventBase> queue,
                                            IServerLogger directLogger,
                                            IEventBusService eventBus,
                                            INotificationsService notificationsService) 
        : base(queue, directLogger, eventBus)
    {
        _notificationsService = notificationsService;
    }

    public override Task HandleAsync(EventBase message)
    {
        // Events whose type matches no case are ignored.
        switch (message)
        {
            case WebAutomationWebTaskCreated e:
                // The five web-task lifecycle events all raise a collection change keyed by the
                // space name taken from e.Space.
                _notificationsService.WebTasksCollectionChanged(e.Space.Name);
                break;
            case WebAutomationWebTaskUpdated e:
                _notificationsService.WebTasksCollectionChanged(e.Space.Name);
                break;
            case WebAutomationWebTaskDeleted e:
                _notificationsService.WebTasksCollectionChanged(e.Space.Name);
                break;
            case WebAutomationOrphanWebTaskDeleted e:
                _notificationsService.WebTasksCollectionChanged(e.Space.Name);
                break;
            case WebAutomationWebTaskSynced e:
                _notificationsService.WebTasksCollectionChanged(e.Space.Name);
                break;
            // Named with its full namespace here and in KnownMessageTypes, so both refer to the
            // same type. It raises an environment change rather than a collection change.
            case BusinessLogic.EventBusEvents.SpaceFeatures.WebAutomationSpaceFeatureStateChanged e:
                _notificationsService.WebAutomationEnvironmentChanged(e.SpaceName);
                break;
            case WebAutomationWebTasksMetricsUpdated e:
                // Unlike the other web-task cases, this passes SpaceId rather than a space name to
                // WebTasksCollectionChanged.
                _notificationsService.WebTasksCollectionChanged(e.SpaceId);
                break;
        }

        // The notification calls are not awaited, so the handler finishes as soon as they return.
        return Task.CompletedTask;
    }

    /// <summary>
    /// Lists exactly the seven types the switch handles. A new event needs both an entry here and a
    /// case above.
    /// </summary>
    public override Type[] KnownMessageTypes => [
        typeof(WebAutomationWebTaskCreated),
        typeof(WebAutomationWebTaskUpdated),
        typeof(WebAutomationWebTaskDeleted),
        typeof(WebAutomationOrphanWebTaskDeleted),
        typeof(WebAutomationWebTaskSynced),
        typeof(BusinessLogic.EventBusEvents.SpaceFeatures.WebAutomationSpaceFeatureStateChanged),
        typeof(WebAutomationWebTasksMetricsUpdated),
    ];
}
