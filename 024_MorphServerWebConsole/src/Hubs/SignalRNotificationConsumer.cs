/*
 * Consumes queued SignalR notifications by running each one against the NotificationsHub context.
 * Failures are reported through the event-bus pipe.
 */
using Microsoft.AspNetCore.SignalR;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.WebConsole.Hubs {
    public class SignalRNotificationConsumer : ICanConsumeAsync<SignalRNotification>, IConsumer {
        private IEventBusPipe<SignalRNotificationConsumer> _eventBusPipe;
        private IHubContext<NotificationsHub, IClientMethodsContract> _hubContext;

        public SignalRNotificationConsumer(
            IEventBusPipe<SignalRNotificationConsumer> eventBusPipe,
            IHubContext<NotificationsHub, IClientMethodsContract> hubContext) {
            _eventBusPipe = eventBusPipe;
            _hubContext = hubContext;
        }

        /// <summary>
        /// An ObjectDisposedException is dropped silently. Any other exception is logged, so an
        /// exception from ExecuteAsync never leaves this method.
        /// </summary>
        public async Task HandleAsync(SignalRNotification value) {
            try {
                await value.ExecuteAsync(_hubContext);
            } catch (ObjectDisposedException) {
                // Cancelled or server is shutting down - ignore the exception
            } catch (Exception ex) {
                _eventBusPipe.LogException(ex, "Error processing SignalR notification");
            }
        }

        /// <summary>
        /// Only logs the exception and completes; nothing is retried.
        /// </summary>
        public Task HandleException(SignalRNotification value, Exception ex) {
            _eventBusPipe.LogException(ex, "Unhandled exception in SignalR notification");
            return Task.CompletedTask;
        }
    }
}
