/*
 * Handles a user's cancel or dismiss request for one computation, with behaviour split by source
 * and current state. A Running or Starting computation of either source has its session canceled
 * on the agent, moves to Stopping, and raises a task- or catalog-item-canceled event. A regular
 * task waiting to retry is finished as canceled through the shared finished handler. A catalog
 * computation that has succeeded, failed or timed out is dismissed by removing it. Any other state
 * is ignored.
 */
using System;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.ComputationServices;
using Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers.RunSessionMessagesHandlers;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services
{
	public sealed class
		UserRequestedComputationCancellationOrDismissEventHandler : ComputationSourceDependedMessageHandler<UserRequestedComputationCancellationOrDismiss>
	{
		private readonly INotificationsService _notificationsService;
		private readonly IEventBusPipe<UserRequestedComputationCancellationOrDismissEventHandler> _eventBusPipe;
		private readonly IComputationsCollection _computationsCollection;
		private readonly IRunSessionFinishedGenericHandler _runSessionFinishedGenericHandler;

		public UserRequestedComputationCancellationOrDismissEventHandler(INotificationsService notificationsService,
			IEventBusPipe<UserRequestedComputationCancellationOrDismissEventHandler> eventBusPipe,
			IComputationsCollection computationsCollection,
			IRunSessionFinishedGenericHandler runSessionFinishedGenericHandler)
		{
			_notificationsService = notificationsService;
			_eventBusPipe = eventBusPipe;
			_computationsCollection = computationsCollection;
			_runSessionFinishedGenericHandler = runSessionFinishedGenericHandler;
		}

		/// <summary>
		/// Cancel is awaited before the state changes, so if the agent call throws, the computation
		/// keeps its earlier state and no state-changed notice goes out.
		/// </summary>
		private async Task stop(Computation computation, IComputingAgent computingAgent, string runSessionToken)
		{
			await computingAgent.RunSessions.Cancel(runSessionToken);
			var newComputationState = computation.SetStoppingState(runSessionToken, computingAgent);
			_notificationsService.ComputationStateChanged(computation, newComputationState);
		}

		protected sealed override async Task HandleTaskComputationAsync(Computation computation,
			UserRequestedComputationCancellationOrDismiss message, RunSessionSourceType.RegularTask task)
		{
			switch (computation.ComputationState)
			{
				case ComputationState.Running running:
					await stop(computation, running.ComputingAgent, running.RunSessionToken);
					// The canceled event is queued only after stop returns, so a failed cancel
					// request raises no event.
					_eventBusPipe.EnqueueEvent(new TaskCanceledEvent(message.InitiatorContext, message.ServerSpace,
						task.id, computation.ProjectDetails));
					break;
				case ComputationState.Starting starting:
					await stop(computation, starting.ComputingAgent, starting.RunSessionToken);
					_eventBusPipe.EnqueueEvent(new TaskCanceledEvent(message.InitiatorContext, message.ServerSpace,
						task.id, computation.ProjectDetails));
					break;
				// No agent is contacted here: the finish carries an empty token and a Canceled
				// state, and goes through the same finished handler the agent-stopped path uses.
				case ComputationState.RetryPending _:
				{
					await _runSessionFinishedGenericHandler.HandleAsync(computation,
						new RunSessionEvent.Finished(DateTime.UtcNow, "", computation.ComputationId,
							new RunSessionStateModel.Canceled()));
					_eventBusPipe.EnqueueEvent(new TaskCanceledEvent(message.InitiatorContext, message.ServerSpace,
						task.id, computation.ProjectDetails));
					break;
				}
			}
		}

		/// <summary>
		/// Unlike the task path, a catalog item in RetryPending is ignored, and its canceled event
		/// also carries the computation's event source.
		/// </summary>
		protected sealed override async Task HandleCatalogComputationAsync(Computation computation,
			UserRequestedComputationCancellationOrDismiss message, RunSessionSourceType.Catalog catalog)
		{
			switch (computation.ComputationState)
			{
				case ComputationState.Running running:
					await stop(computation, running.ComputingAgent, running.RunSessionToken);
					_eventBusPipe.EnqueueEvent(new CatalogItemCanceledEvent(message.InitiatorContext, message.ServerSpace, catalog.id,computation.EventSource,
						computation.ProjectDetails));
					break;
				case ComputationState.Starting starting:
					await stop(computation, starting.ComputingAgent, starting.RunSessionToken);
					_eventBusPipe.EnqueueEvent(new CatalogItemCanceledEvent(message.InitiatorContext, message.ServerSpace, catalog.id, computation.EventSource,
						computation.ProjectDetails));
					break;
				// Finished catalog states are dismissed; the disappeared notice is sent only if
				// this call removed the entry, so a repeated dismiss sends no second notice.
				case ComputationState.Success _:
				case ComputationState.Failure _:
				case ComputationState.TimedOut _:
				{
					if (_computationsCollection.TryRemove(computation.ComputationId, out _))
					{
						_notificationsService.ComputationDisappeared(computation);
					}

					break;
				}
			}
		}
	}
}
