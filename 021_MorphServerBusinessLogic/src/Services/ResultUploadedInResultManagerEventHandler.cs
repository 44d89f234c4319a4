/*
 * Moves a computation out of its result-pending state once its result has been uploaded, with the
 * next state chosen by the computation's source. For a regular task, a pending computation gets
 * the task-finished state and a disappeared notice. The space's job listing is then refreshed
 * either way. For a catalog item, the outcome selects success, failure or timed-out, or removal on
 * cancel. Any finished strategy runs only after the state change.
 */
using System;
using System.Threading.Tasks;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.ComputationServices;
using Morph.Server.BusinessLogic.Services.ComputationServices.FinishedStrategy;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services
{
	public class ResultUploadedInResultManagerEventHandler : ComputationSourceDependedMessageHandler<ResultUploadedInResultManagerEvent>
	{
		private readonly INotificationsService _notificationsService;
		private readonly ISpacesManager _spacesManager;
		private readonly IComputationsCollection _computationsCollection;

		public ResultUploadedInResultManagerEventHandler(INotificationsService notificationsService,
			ISpacesManager spacesManager, IComputationsCollection computationsCollection)
		{
			_notificationsService = notificationsService;
			_spacesManager = spacesManager;
			_computationsCollection = computationsCollection;
		}

		/// <summary>
		/// With no strategy set this does nothing.
		/// </summary>
		public async Task ApplyComputationFinishedPostProcessingRules(Computation computation)
		{
			if (computation.ComputationFinishedStrategy.IsSome())
				await computation.ComputationFinishedStrategy.Value.ApplyAsync(computation);
		}

		protected override async Task
			HandleTaskComputationAsync(Computation computation, ResultUploadedInResultManagerEvent resultUploadedInResultManagerEvent, RunSessionSourceType.RegularTask task)
		{
			// Only FinishedResultPending is advanced, and its timestamp is reused, so the recorded
			// finish time is when the run ended, not when the upload event arrived.
			if (computation.ComputationState is ComputationState.FinishedResultPending finishedResultPending)
			{
				computation.SetTaskFinishedState(resultUploadedInResultManagerEvent.WorkflowExecutionResult, finishedResultPending.FinishTimestamp);
				_notificationsService.ComputationDisappeared(computation);
				await ApplyComputationFinishedPostProcessingRules(computation);
			}

			// This runs even when the computation was not pending, so every upload event refreshes
			// the task listing; a missing space or unknown job id skips the notice.
			var space = _spacesManager.GetSpace(computation.SpaceName);
			if (space != null)
			{
				space.SpaceTasks.GetJobById(task.id)
					.MatchSome(job =>
					{
						_notificationsService.TasksUpdated(space, job, _computationsCollection.GetActiveCountPerEventSource(space.NameNormalized, computation.RunSessionSourceType));
					});
			}
		}

		protected override async Task HandleCatalogComputationAsync(Computation computation, ResultUploadedInResultManagerEvent resultUploadedInResultManagerEvent,
			RunSessionSourceType.Catalog catalog)
		{
			if (computation.ComputationState is ComputationState.FinishedResultPending finishedResultPending)
			{
				switch (resultUploadedInResultManagerEvent.WorkflowExecutionResult.ComputationResult)
				{
					case ComputationResult.Success success:
						computation.SetSuccessState(resultUploadedInResultManagerEvent.WorkflowExecutionResult.JournalEntryId, success, finishedResultPending.FinishTimestamp);
						_notificationsService.ComputationStateChanged(computation, computation.ComputationState);
						break;
					case ComputationResult.Failure failure:
						computation.SetFailedState(resultUploadedInResultManagerEvent.WorkflowExecutionResult.JournalEntryId, failure, finishedResultPending.FinishTimestamp);
						_notificationsService.ComputationStateChanged(computation, computation.ComputationState);
						break;
					default:
					{
						// Outcomes other than Success and Failure are told apart by flags. A
						// canceled result removes the computation and reports it gone instead of
						// storing a final state. A timed-out one gets the timed-out state.
						// Anything else throws before the finished strategy runs.
						if (resultUploadedInResultManagerEvent.WorkflowExecutionResult.ComputationResult.IsCanceled)
						{
							_computationsCollection.TryRemove(computation.ComputationId, out _);
							_notificationsService.ComputationDisappeared(computation);
						}
						else if (resultUploadedInResultManagerEvent.WorkflowExecutionResult.ComputationResult.IsTimedOut)
						{
							computation.SetTimedOutState(resultUploadedInResultManagerEvent.WorkflowExecutionResult.JournalEntryId, finishedResultPending.FinishTimestamp);
							_notificationsService.ComputationStateChanged(computation,
								computation.ComputationState);
						}
						else
						{
							throw new NotSupportedException("ComputationResult type not supported");
						}

						break;
					}
				}


				// Reached after success, failure, timeout and cancel; after a cancel the
				// computation has already left the collection when the strategy receives it.
				await ApplyComputationFinishedPostProcessingRules(computation);
			}
		}
	}
}
