/*
 * Completes a computation once its result has reached the result manager, moving it out of
 * FinishedResultPending into its final state. Regular and web tasks store the whole workflow
 * execution result, then signal that the computation is disappearing and run post-processing.
 * Catalog, SQL query and API endpoint sources share HandleResultUploadedAsync. That method picks
 * Success, Failure, Cancelled or TimedOut from the computation result and notifies listeners. It
 * then runs the optional finished strategy. For API endpoints it also always removes the
 * computation from the collection and signals disappearance.
 */
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Model;
using static Morph.Server.BusinessLogic.Model.ComputationState;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.BusinessLogic.Services.ComputationServices.FinishedStrategy;
using Morph.Server.FSLogic.Models;
using static Morph.Server.FSLogic.Models.ComputationResult;
using static Morph.Server.FSLogic.Models.RunSessionSourceType;

namespace Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers
{
    public class
        ResultUploadedInResultManagerEventHandler : ComputationSourceDependedMessageHandler<
            ResultUploadedInResultManagerEvent
        >
    {
        /// <summary>
        /// The collection that TryRemove takes computations out of once their result is final.
        /// </summary>
        private readonly IComputationsCollection _computationsCollection;

        public ResultUploadedInResultManagerEventHandler(IComputationsCollection computationsCollection)
        {
            _computationsCollection = computationsCollection;
        }

        /// <summary>
        /// Runs the computation's finished strategy only when one is configured (IsSome). Otherwise
        /// it returns at once without doing anything.
        /// </summary>
        public async Task ApplyComputationFinishedPostProcessingRules(Computation computation)
        {
            //perform cleanup or resource upload if there is configured rule
            if (computation.ComputationFinishedStrategy.IsSome())
            {
                await computation.ComputationFinishedStrategy.Value.ApplyAsync(computation).ConfigureAwait(false);
            }
        }

        protected override async Task HandleTaskComputationAsync(Computation computation,
            ResultUploadedInResultManagerEvent resultUploadedInResultManagerEvent, RegularTask task)
        {
            // A result event for a task that is not in FinishedResultPending is ignored, so a late
            // or repeated upload does not change the state again.
            if (computation.ComputationState is FinishedResultPending)
            {
                // The finish time comes from the FinishedResultPending state, so it is the time
                // execution ended, not the time the upload arrived.
                computation.SetTaskFinishedState(resultUploadedInResultManagerEvent.WorkflowExecutionResult,
                    ((FinishedResultPending)computation.ComputationState).FinishTimestamp);
                // Listeners are told the computation is disappearing before the finished strategy
                // runs.
                await computation.SignalNotification.ComputationDisappearingAsync(computation);
                await ApplyComputationFinishedPostProcessingRules(computation).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Web tasks follow exactly the same steps as regular tasks.
        /// </summary>
        protected override async Task HandleWebTaskComputationAsync(Computation computation,
            ResultUploadedInResultManagerEvent resultUploadedInResultManagerEvent, WebTask webTask)
        {
            if (computation.ComputationState is FinishedResultPending)
            {
                computation.SetTaskFinishedState(resultUploadedInResultManagerEvent.WorkflowExecutionResult,
                    ((FinishedResultPending)computation.ComputationState).FinishTimestamp);
                await computation.SignalNotification.ComputationDisappearingAsync(computation);
                await ApplyComputationFinishedPostProcessingRules(computation).ConfigureAwait(false);
            }
        }

        protected override Task HandleCatalogComputationAsync(Computation computation,
            ResultUploadedInResultManagerEvent resultUploadedInResultManagerEvent, RunSessionSourceType.Catalog catalog)
        {
            // False: catalog computations stay in the collection after success, failure or
            // time-out. They are removed only in the cancelled branch.
            return HandleResultUploadedAsync(computation, resultUploadedInResultManagerEvent, false);
        }

        protected override Task HandleSqlQueryComputationAsync(Computation computation,
            ResultUploadedInResultManagerEvent resultUploadedInResultManagerEvent, SqlQuery sqlQuery)
        {
            return HandleResultUploadedAsync(computation, resultUploadedInResultManagerEvent, false);
        }

        protected override Task HandleCustomApiEndpointAsync(Computation computation,
            ResultUploadedInResultManagerEvent resultUploadedInResultManagerEvent, APIEndpoint customApiEndpoint)
        {
            // True: endpoint computations are always removed, through the finally block, whatever
            // the result or outcome.
            return HandleResultUploadedAsync(computation, resultUploadedInResultManagerEvent, true);
        }

        /// <summary>
        /// removeAndDisappearOnFinish moves removal and the disappearing signal into finally.
        /// Example: for an API endpoint whose state is already final, nothing inside the if runs,
        /// yet the computation is still removed.
        /// </summary>
        private async Task HandleResultUploadedAsync(Computation computation,
            ResultUploadedInResultManagerEvent resultUploadedInResultManagerEvent,
            bool removeAndDisappearOnFinish)
        {
            try
            {
                //it is possible that computation still needs to be done after change state.
                if (computation.ComputationState is FinishedResultPending finishedResultPending)
                {
                    var computationResult = resultUploadedInResultManagerEvent.WorkflowExecutionResult.ComputationResult;
                    switch (computationResult)
                    {
                        // Success and Failure are recognised by subtype. Each stores the journal
                        // entry id, the result and the pending finish time, then reports the new
                        // state.
                        case ComputationResult.Success success:
                            computation.SetSuccessState(
                                resultUploadedInResultManagerEvent.WorkflowExecutionResult.JournalEntryId, success,
                                finishedResultPending.FinishTimestamp);
                            computation.SignalNotification.ComputationStateChanged(computation,
                                computation.ComputationState);
                            break;

                        case ComputationResult.Failure failure:
                            computation.SetFailedState(
                                resultUploadedInResultManagerEvent.WorkflowExecutionResult.JournalEntryId, failure,
                                finishedResultPending.FinishTimestamp);
                            computation.SignalNotification.ComputationStateChanged(computation,
                                computation.ComputationState);
                            break;
                        default:
                            // Results that are neither Success nor Failure are sorted by the
                            // IsCanceled and IsTimedOut flags, with cancellation checked first.
                            if (computationResult.IsCanceled)
                            {
                                computation.SetCancelledState(
                                    resultUploadedInResultManagerEvent.WorkflowExecutionResult.JournalEntryId,
                                    finishedResultPending.FinishTimestamp);
                                // A cancelled computation from a non-endpoint source is removed
                                // here at once. For endpoint sources the finally block does this,
                                // so removal and the signal happen exactly once either way. No
                                // ComputationStateChanged is raised for cancellation.
                                if (!removeAndDisappearOnFinish)
                                {
                                    _computationsCollection.TryRemove(computation.ComputationId, out _);
                                    await computation.SignalNotification.ComputationDisappearingAsync(computation);
                                }
                            }
                            else if (computationResult.IsTimedOut)
                            {
                                computation.SetTimedOutState(
                                    resultUploadedInResultManagerEvent.WorkflowExecutionResult.JournalEntryId,
                                    finishedResultPending.FinishTimestamp);
                                computation.SignalNotification.ComputationStateChanged(computation,
                                    computation.ComputationState);
                            }
                            else
                            {
                                // The exception skips post-processing and propagates. Before it
                                // does, the finally block still removes endpoint computations.
                                throw new NotSupportedException("ComputationResult type not supported");
                            }

                            break;
                    }

                    // Runs after the final state is set, for every branch that did not throw.
                    await ApplyComputationFinishedPostProcessingRules(computation).ConfigureAwait(false);
                }
            }
            finally
            {
                // Runs even when the state was not pending or when an exception was thrown.
                if (removeAndDisappearOnFinish)
                {
                    _computationsCollection.TryRemove(computation.ComputationId, out _);
                    await computation.SignalNotification.ComputationDisappearingAsync(computation);
                }
            }
        }
    }
}
