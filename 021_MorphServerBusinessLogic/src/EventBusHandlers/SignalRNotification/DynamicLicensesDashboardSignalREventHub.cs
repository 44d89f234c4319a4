/*
 * Recomputes the dynamic licenses dashboard on each accepted event and pushes it to clients
 * together with the current license signature. The event itself is never inspected. A license
 * dashboard change and a space appearing, disappearing or changing configuration all cause the
 * same full refresh.
 */
namespace Morph.Server.BusinessLogic.EventBusHandlers.SignalRNotification;

using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic.DynamicLicensing;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.DynamicLicensing;

using System.Threading.Tasks;

/// <summary>
/// Listens for events which are related to rendering of DynamicLicensesDashboard and notifies SignalR Hub
/// </summary>
public sealed class DynamicLicensesDashboardSignalREventHub : QueuedSingleEventHandlerBase<EventBase>, IStopOnServerShutdown
{
    private readonly IDynamicLicensingDashboardService _dynamicLicensingDashboardService;
    private readonly INotificationsService _notificationsService;
    private readonly ICachedLicenseManager _licenseManager;

    public DynamicLicensesDashboardSignalREventHub(IMailboxQueue<EventBase> queue, IServerLogger directLogger,
        IEventBusService eventBus,
        IDynamicLicensingDashboardService dynamicLicensingDashboardService,
        INotificationsService notificationsService,
        ICachedLicenseManager licenseManager) : base(queue, directLogger, eventBus)
    {
        _dynamicLicensingDashboardService = dynamicLicensingDashboardService;
        _notificationsService = notificationsService;
        _licenseManager = licenseManager;
    }

    public override async Task HandleAsync(EventBase e)
    {
        // A new, empty ListAssignmentsRequest is passed, so nothing from the triggering event
        // narrows what the dashboard contains.
        var dashboard = await _dynamicLicensingDashboardService.GetLicensesDashboardAsync(new ListAssignmentsRequest())
            .ConfigureAwait(false);

        // The signature comes from the cached license manager after the dashboard is built, and
        // both are sent in a single notification.
        var signature = _licenseManager.GetSignature();

        _notificationsService.DynamicLicensesDashboardChanged(dashboard, signature);

    }

    public override Type[] KnownMessageTypes => new[] { typeof(DynamicLicensesDashboardChanged), typeof(SpaceConfigurationChangedEvent), typeof(SpaceDisappearedEvent), typeof(SpaceAppearedEvent) };
}
