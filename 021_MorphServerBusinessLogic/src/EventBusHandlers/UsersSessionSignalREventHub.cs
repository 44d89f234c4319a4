/*
 * Handles user session events by telling the notifications service that the session list has
 * changed. The queue, logger and event bus are passed to the base handler. Only the arrival of an
 * event matters here, because its contents are never read.
 */
using System;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.EventBusHandlers
{
    public sealed class UsersSessionSignalREventHub : QueuedSingleEventHandlerBase<UserSessionBaseEvent>
    {
        private readonly INotificationsService _notificationsService;

        public UsersSessionSignalREventHub(IMailboxQueue<UserSessionBaseEvent> queue, IServerLogger directLogger,
            IEventBusService eventBus, INotificationsService notificationsService)
            : base(queue, directLogger, eventBus)
        {
            _notificationsService = notificationsService;
        }

        public override Task HandleAsync(UserSessionBaseEvent message)
        {
            _notificationsService.UserSessionsListChanged();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Lists the two session event types handled here. A new array is built on each read.
        /// </summary>
        public override Type[] KnownMessageTypes => new[]
        {
            typeof(UserSessionStartedEvent),
            typeof(UserSessionClosedEvent),
        };
    }
}
