/*
 * Forwards memory figures from RAM usage update events to clients as separate notifications: one
 * for the whole computer when a value is present, and one per space. Nothing is fetched, so the
 * handler completes synchronously.
 */
namespace Morph.Server.BusinessLogic.EventBusHandlers.SignalRNotification;

using Morph.FSContracts;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.BusinessLogic.EventBusEvents.SelfCheck;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;

using System.Threading.Tasks;

/// <summary>
/// Handles events for updating RAM usage in runtime environment.
/// </summary>
public sealed class ServerGlobalDashboardSignalREventHub : QueuedSingleEventHandlerBase<SystemEventBase>,
    IStopOnServerShutdown
{
    private readonly INotificationsService _notificationsService;

    public ServerGlobalDashboardSignalREventHub(IMailboxQueue<SystemEventBase> queue, IServerLogger directLogger,
        IEventBusService eventBus,
        INotificationsService notificationsService) : base(queue, directLogger, eventBus)
    {
        _notificationsService = notificationsService;
    }

    public override Task HandleAsync(SystemEventBase message)
    {
        switch (message)
        {
            case RAMUsageUpdatedEvent e:
                // MatchSome calls the computer RAM notification only when the option holds a
                // value; otherwise nothing is sent for the computer.
                e.MemoryUsageInfo.ComputerRAMUsage.MatchSome(_notificationsService.ComputerRAMUsageUpdated);
                // Each SpacesRam entry produces its own notification from the space name and RAM
                // stored in the entry's value. An empty collection sends no space notifications.
                foreach (var record in e.MemoryUsageInfo.SpacesRam)
                {
                    _notificationsService.SpaceRAMUsageUpdated(record.Value.spaceName, record.Value.ram);
                }
                break;
        }

        return Task.CompletedTask;
    }

    public override Type[] KnownMessageTypes => new[] { typeof(RAMUsageUpdatedEvent) };
}
