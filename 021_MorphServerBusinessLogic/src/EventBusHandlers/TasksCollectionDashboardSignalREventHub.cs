/*
 * Turns task and space events from the event bus into dashboard notifications sent through the
 * notifications service. HandleAsync picks a case by the event's runtime type. For created,
 * updated, enabled, disabled and scheduler-triggered tasks, it looks the job up by id in the
 * event's space and hands the result to MatchSome with the matching notification. A deleted task
 * sends only its id, and an appeared space sends only its name. All work runs synchronously, so
 * the returned task is already complete.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.EventBusHandlers
{
	public sealed class TasksCollectionDashboardSignalREventHub : QueuedSingleEventHandlerBase<EventBase>
	{
		private readonly INotificationsService _notificationsService;


		public TasksCollectionDashboardSignalREventHub(IMailboxQueue<EventBase> queue, IServerLogger directLogger, IEventBusService eventBus, INotificationsService notificationsService)
			: base(queue, directLogger, eventBus)
		{
			_notificationsService = notificationsService;
		}


		public override Task HandleAsync(EventBase message)
		{
			switch (message)
			{
				case TaskTriggeredEvent m:
				{
					// Only triggers whose initiator is the system with the scheduler subtype are
					// reported; a trigger from any other initiator sends nothing.
					if (m.InitiatorContext.Initiator is InitiatorType.System system && system.e.Subtype.IsScheduler)
					{
						m.Space.SpaceTasks.GetJobById(m.TaskId).MatchSome(job => _notificationsService.TasksUpdated(m.Space, job));
					}

					break;
				}
				case TaskUpdatedEvent m1:
				{
					m1.Space.SpaceTasks.GetJobById(m1.TaskId).MatchSome(job => _notificationsService.TasksUpdated(m1.Space, job));

					break;
				}
				case TaskDisabledEvent m2:
				{
					m2.Space.SpaceTasks.GetJobById(m2.TaskId).MatchSome(job => _notificationsService.TasksUpdated(m2.Space, job));

					break;
				}
				case TaskEnabledEvent m3:
				{
					m3.Space.SpaceTasks.GetJobById(m3.TaskId).MatchSome(job => _notificationsService.TasksUpdated(m3.Space, job));

					break;
				}
				// There is no job lookup in this case: the notification carries just the space and
				// the task id.
				case TaskDeletedEvent m:
				{
					_notificationsService.TasksDeleted(m.Space, m.TaskId);

					break;
				}
				case TaskCreatedEvent m:
				{
					m.Space.SpaceTasks.GetJobById(m.TaskId).MatchSome(job => _notificationsService.TasksCreated(m.Space, job));

					break;
				}
				case SpaceAppearedEvent m:
				{
					_notificationsService.TasksCollectionChanged(m.SpaceName);

					break;
				}
			}

			// An event that matches none of the cases reaches this point with no notification
			// sent.
			return Task.CompletedTask;
		}
		
		public override Type[] KnownMessageTypes => new[]
		{
			typeof(TaskCreatedEvent),
			typeof(TaskUpdatedEvent),
			typeof(TaskDeletedEvent),
			typeof(SpaceAppearedEvent),
			typeof(TaskTriggeredEvent),
			typeof(TaskDisabledEvent),
			typeof(TaskEnabledEvent)
		};
	}
}
