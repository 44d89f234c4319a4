/*
 * Relays custom API server endpoint, environment and metrics events to the notifications service,
 * with one notification per event and no data fetched. HandleAsync only pattern-matches the event
 * to the matching notification method and returns an already completed task. Created and updated
 * endpoints go out in full, a deleted endpoint goes out as its id, and both environment-related
 * events reduce to a space name.
 */
namespace Morph.Server.BusinessLogic.EventBusHandlers.SignalRNotification;

using Morph.Server.BusinessLogic.EventBusEvents.SpaceFeatures;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.CustomApiServer;

using Serilog;

using System.Threading.Tasks;

/// <summary>
/// Listens for events which are related to rendering of CustomApiServerEndpointDashboard and notifies SignalR Hub
/// </summary>
public sealed class CustomApiServerEndpointsDashboardSignalREventHub : QueuedSingleEventHandlerBase<EventBase>,
    IStopOnServerShutdown
{
    private readonly INotificationsService _notificationsService;

    public CustomApiServerEndpointsDashboardSignalREventHub(IMailboxQueue<EventBase> queue,
        IServerLogger directLogger, IEventBusService eventBus,
        INotificationsService notificationsService) : base(queue, directLogger, eventBus)
    {
        _notificationsService = notificationsService;
    }

    public override Task HandleAsync(EventBase message)
    {
        // A message that matches none of the cases below passes through the switch and sends
        // nothing.
        switch (message)
        {
            case CustomApiServerEndpointCreated e:
                _notificationsService.CustomApiServerEndpointCreated(e.ApiServerModule, e.Endpoint);
                break;
            case CustomApiServerEndpointDeleted e:
                // Clients are told which endpoint was removed only through its EndpointId, not the
                // full endpoint.
                _notificationsService.CustomApiServerEndpointDeleted(e.ApiServerModule, e.Endpoint.EndpointId);
                break;
            case CustomApiServerEndpointUpdated e:
                _notificationsService.CustomApiServerEndpointUpdated(e.ApiServerModule, e.Endpoint);
                break;
            case CustomApiServerEnvironmentChangedEvent e:
                // An environment change and an API server feature state change both send the same
                // environment-changed notification. The first takes the space name from its
                // module; the second reads it straight from the event.
                _notificationsService.CustomApiServerEnvironmentChanged(e.ApiServerModule.SpaceName);
                break;
            case ApiServerSpaceFeatureStateChanged e:
                _notificationsService.CustomApiServerEnvironmentChanged(e.SpaceName);
                break;
            case CustomApiServerRequestsMetricsChangedEvent e:
                // The event's space name and ChangedMetrics are passed on exactly as received.
                _notificationsService.CustomApiServerMetricsChanged(e.SpaceName, e.ChangedMetrics);
                break;
        }

        return Task.CompletedTask;
    }

    public override Type[] KnownMessageTypes => new[] { typeof(CustomApiServerEndpointCreated), typeof(CustomApiServerEndpointUpdated),
        typeof(CustomApiServerEndpointDeleted), typeof(CustomApiServerEnvironmentChangedEvent), typeof(CustomApiServerRequestsMetricsChangedEvent), typeof(CustomApiServerEndpointEnabled), typeof(CustomApiServerEndpointDisabled),
typeof(ApiServerSpaceFeatureStateChanged)};
}
