/*
 * Turns events about tasks, spaces, agents and space features into notifications for the spaces
 * dashboard. HandleAsync sorts each event by its type. Structural and multi-state events cause a
 * fresh dashboard snapshot to be fetched and sent whole. Single-feature state changes forward only
 * the event's Data, typed per feature. KnownMessageTypes lists exactly the seventeen types the
 * switch matches, so the two lists must be kept in step.
 */
using System;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.BusinessLogic.EventBusEvents.Agents;
using Morph.Server.BusinessLogic.EventBusEvents.SpaceFeatures;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model.Dashboards.Spaces;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.SftpServer;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Services;

namespace Morph.Server.BusinessLogic.EventBusHandlers.SignalRNotification
{
	/// <summary>
	///     Handles events that cause re-rendering of the SpacesCollectionDashboard component
	/// </summary>
	/// <seealso cref="Morph.Server.FSLogic.EventBusHandlers.QueuedSingleEventHandlerBase&lt;Morph.Server.FSLogic.Events.EventBase&gt;" />
	/// <seealso cref="Morph.Server.FSLogic.Interfaces.IStopOnServerShutdown" />
	public sealed class SpacesCollectionDashboardSignalREventHub : QueuedSingleEventHandlerBase<EventBase>,
		IStopOnServerShutdown
	{
		/// <summary>
		/// Receives every notification this handler sends, both whole-dashboard and single-space
		/// updates.
		/// </summary>
		readonly INotificationsService _notificationsService;
		/// <summary>
		/// Source of the full dashboard snapshot, read again for each dashboard-wide event.
		/// </summary>
		readonly ISpacesDashboardService _spacesDashboardService;

		/// <summary>
		/// The queue, logger and event bus are passed straight to the base handler; only the two
		/// services are kept for HandleAsync.
		/// </summary>
		public SpacesCollectionDashboardSignalREventHub(IMailboxQueue<EventBase> queue, IServerLogger directLogger,
			IEventBusService eventBus, INotificationsService notificationsService,
			ISpacesDashboardService spacesDashboardService) : base(queue, directLogger, eventBus)
		{
			_notificationsService = notificationsService;
			_spacesDashboardService = spacesDashboardService;
		}

		/// <inheritdoc />
		public override Task HandleAsync(EventBase message)
		{
			// An event whose type matches no case falls through, so nothing is sent and the
			// returned task still completes.
			switch (message)
			{
				case TaskCreatedEvent _:
				case TaskDeletedEvent _:
				case SpaceTasksReloadedEvent _:
				case SpaceAppearedEvent _:
				case SpaceDisappearedEvent _:
				case SpaceConfigurationChangedEvent _:
				case AgentStatusChangedEvent _:
				case ApiServerSpaceFeatureMultiStateChanged _:
				case DataCatalogSpaceFeatureMultiStateChanged _:
				case SpaceTasksFeatureMultiStateChanged _:
				case WebAutomationSpaceFeatureMultiStateChanged _:
				case SftpServerSpaceFeatureMultiStateChanged _:
				{
					// The whole dashboard is rebuilt rather than patched, so what is sent reflects
					// state at handling time; a burst of ten such events leads to ten fetches and
					// ten sends.
					SpacesDashboard dashboard = _spacesDashboardService.GetDashboard();
					_notificationsService.SpacesDashboardChanged(dashboard);
					break;
				}

				case ApiServerSpaceFeatureStateChanged m0:
				{
					// Unlike the other feature cases, the payload type argument here is object, so
					// no feature-specific type is fixed for API server data.
					_notificationsService.SpaceStateChanged<object>(m0.Data);
					break;
				}

				case DataCatalogSpaceFeatureStateChanged m1:
				{
					// Catalog feature changes carry a CatalogRepository as their payload.
					_notificationsService.SpaceStateChanged<CatalogRepository>(m1.Data);
					break;
				}

				case SpaceTasksFeatureStateChanged m2:
				{
					_notificationsService.SpaceStateChanged<ComposedServerTaskFeature>(m2.Data);
					break;
				}

				case WebAutomationSpaceFeatureStateChanged m3:
				{
					_notificationsService.SpaceStateChanged<IWebAutomationFeature>(m3.Data);
					break;
				}

				case SftpServerSpaceFeatureStateChanged m4:
				{
					// This is the last matched type; any event not caught by one of the cases
					// above gets no notification.
					_notificationsService.SpaceStateChanged<ISftpServerFeature>(m4.Data);
					break;
				}
			}

			// Both service calls run synchronously inside the switch, so the work is already done
			// when this completed task is returned.
			return Task.CompletedTask;
		}

		/// <inheritdoc />
		public override Type[] KnownMessageTypes => new[]
		{
			//types of known events - which should trigger notifications
			typeof(TaskCreatedEvent),
			typeof(TaskDeletedEvent),
			typeof(SpaceTasksReloadedEvent),
			typeof(SpaceAppearedEvent),
			typeof(SpaceDisappearedEvent),
			typeof(SpaceConfigurationChangedEvent),
			typeof(AgentStatusChangedEvent),
			typeof(ApiServerSpaceFeatureMultiStateChanged),
			typeof(DataCatalogSpaceFeatureMultiStateChanged),
			typeof(SpaceTasksFeatureMultiStateChanged),
			typeof(WebAutomationSpaceFeatureMultiStateChanged),
			typeof(SftpServerSpaceFeatureMultiStateChanged),
			typeof(ApiServerSpaceFeatureStateChanged),
			typeof(DataCatalogSpaceFeatureStateChanged),
			typeof(SpaceTasksFeatureStateChanged),
			typeof(WebAutomationSpaceFeatureStateChanged),
			typeof(SftpServerSpaceFeatureStateChanged)
		};
	}
}
