/*
 * Handles queued session-closed events by disconnecting that session's SignalR clients. For each
 * connection mapped to the closed session, it sends a server force-logout notification and then
 * starts a timer that calls TryAbort after 3000 ms.
 */
using Microsoft.AspNetCore.SignalR;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.WebConsole.Hubs;

public sealed class SignalRConnectionShutdownHub : QueuedSingleEventHandlerBase<UserSessionClosedEvent> {
    private readonly ISignalRConnections _signalRConnections;
    private readonly INotificationsService _notificationsService;

    public SignalRConnectionShutdownHub(
        IMailboxQueue<UserSessionClosedEvent> queue,
        IServerLogger directLogger,
        IEventBusService eventBus,
        ISignalRConnections signalRConnections,
        INotificationsService notificationsService) : base(queue, directLogger, eventBus) {
        _signalRConnections = signalRConnections;
        _notificationsService = notificationsService;
    }

    public override Task HandleAsync(UserSessionClosedEvent sessionClosedEvent) {
        // The lookup returns an array snapshot, so an empty result sends nothing and starts no
        // timers.
        var connections = _signalRConnections.GetConnectionsBySessionId(sessionClosedEvent.Session.Id);
        foreach (var connectionId in connections) {
            // 1) Обычная команда клиенту корректно разлогиниться
            _notificationsService.ServerForceLogout(connectionId);

            // 2) Фоновый watchdog: если за отведённое время клиент не отключился — аккуратно фоллбэк
            _ = Task.Delay(3000).ContinueWith(_ => _signalRConnections.TryAbort(connectionId));
        }

        // Completes at once: the delay tasks are discarded and not awaited, so each abort runs
        // later on its own, after the handler has finished.
        return Task.CompletedTask;
    }
}
