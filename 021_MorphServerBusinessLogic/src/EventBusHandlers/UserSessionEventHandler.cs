/*
 * Reacts to user session start and close events by telling the notifications service that the
 * session list has changed.
 */
using System;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.EventBusHandlers
{
	public sealed class UserSessionEventHandler : QueuedSingleEventHandlerBase<UserSessionBaseEvent>
	{
		private readonly INotificationsService _notificationsService;

		public UserSessionEventHandler(IMailboxQueue<UserSessionBaseEvent> queue, IServerLogger directLogger, IEventBusService eventBus, INotificationsService notificationsService)
			: base(queue, directLogger, eventBus)
		{
			_notificationsService = notificationsService;
		}

		public override Task HandleAsync(UserSessionBaseEvent message)
		{
			// Neither the message's contents nor its concrete type are used, so every started or
			// closed event triggers the same parameterless notification.
			_notificationsService.UserSessionsListChanged();

			return Task.CompletedTask;
		}

		public override Type[] KnownMessageTypes => new[]
		{
			typeof(UserSessionStartedEvent),
			typeof(UserSessionClosedEvent)
		};
	}
}
