/*
 * Rebuilds the whole admin dashboard and pushes it to connected clients whenever one of a fixed
 * set of events arrives. HandleAsync never looks at the event it receives, so every accepted event
 * triggers the same full fetch and the same notification.
 */
namespace Morph.Server.BusinessLogic.EventBusHandlers.SignalRNotification;

using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.AdminDashboard;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.BusinessLogic.EventBusEvents.SelfCheck;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;

using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Listens for events which are related to rendering of AdminDashboard and notifies SignalR Hub
/// </summary>
public sealed class AdminDashboardSignalREventHub : QueuedSingleEventHandlerBase<EventBase>,
    IStopOnServerShutdown
{
    private readonly INotificationsService _notificationsService;
    private readonly IAdminDashboardService _adminDashboardService;
    private readonly IInitiatorContextFactory _initiatorContextFactory;

    public AdminDashboardSignalREventHub(IMailboxQueue<EventBase> queue, IServerLogger directLogger,
        IEventBusService eventBus,
        INotificationsService notificationsService,
        IAdminDashboardService adminDashboardService,
        IInitiatorContextFactory initiatorContextFactory) : base(queue, directLogger, eventBus)
    {
        _notificationsService = notificationsService;
        _adminDashboardService = adminDashboardService;
        _initiatorContextFactory = initiatorContextFactory;
    }

    public override async Task HandleAsync(EventBase message)
    {
        // The dashboard is read under a system-module initiator context for this handler, not on
        // behalf of whoever raised the event.
        var initiatorCtx = _initiatorContextFactory.ForSystemModule<AdminDashboardSignalREventHub>();

        // CancellationToken.None means nothing in this handler can cancel the fetch once it has
        // started.
        var adminDashboard =
            await _adminDashboardService.GetAdminDashboardAsync(initiatorCtx, CancellationToken.None);

        _notificationsService.AdminDashboardChanged(adminDashboard);
    }

    /// <summary>
    /// Only these types reach the handler. Because HandleAsync does not branch on type, adding a
    /// type here is enough to make that event refresh the dashboard.
    /// </summary>
    public override Type[] KnownMessageTypes => new[] { typeof(RAMUsageUpdatedEvent), typeof(UserAccountDeletedEvent), typeof(UserAccountCreatedEvent),
typeof(UserGroupCreatedEvent), typeof(UserGroupDeletedEvent), typeof(ServerLicenseReEvaluatedEvent), typeof(RunAsAccountConfigurationCreatedEvent),
    typeof(RunAsAccountConfigurationDeletedEvent)};
}
