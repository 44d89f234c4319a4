/*
 * Receives computation mailbox messages and moves each tracked computation through its life cycle.
 * It starts run sessions on a resolved computing agent, applies the agent's run-session reports,
 * and fails computations whose agent instance stopped. It also cancels on user request and marks
 * results ready once they are uploaded. The constructor registers the instance as the mailbox
 * consumer, so every message enters through HandleAsync, which looks computations up by id in the
 * shared collection. Every path that ends a run goes through TriggerRunSessionFinishedEvent, which
 * sets the result-pending state; a later result-uploaded message moves that state on to
 * result-ready.
 */
using System;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Locations;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model;
using static Morph.Server.BusinessLogic.Model.ComputationState;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.FSContracts;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Holds no per-computation data itself; all computation state lives in the injected collection
    /// and in the Computation objects it returns.
    /// </summary>
    public class ComputationMailboxProcessingService :
        ICanConsumeAsync<ComputationMessageBase>,
        IConsumer
    {
        /// <summary>
        /// Used both to log handler exceptions and to enqueue the finished event that closes each
        /// run.
        /// </summary>
        private readonly IEventBusPipe<ComputationMailboxProcessingService> _eventBusPipe;
        /// <summary>
        /// Shared store of computations, queried by computation id and, for agent shutdowns,
        /// scanned over all active entries.
        /// </summary>
        private readonly IComputationsCollection _computationsCollection;
        private readonly IComputationsMailboxService _computationsMailboxService;
        /// <summary>
        /// Receives every state, status-text, task and disappearance change made here, so clients
        /// see the same transitions the computation records.
        /// </summary>
        private readonly INotificationsService _notificationsService;
        /// <summary>
        /// Picks the computing agent for a server space when a start is requested; the chosen agent
        /// is then stored in the computation's state.
        /// </summary>
        private readonly IComputingAgentResolvingService _computingAgentResolvingService;
        private readonly ISpacesManager _spacesManager;

        /// <summary>
        /// All dependencies are captured before the consumer registration at the end, so a message
        /// delivered right after registration finds the fields already set.
        /// </summary>
        public ComputationMailboxProcessingService(
            IEventBusPipe<ComputationMailboxProcessingService> eventBusPipe,
            IComputationsCollection computationsCollection,
            IComputationsMailboxService computationsMailboxService,
            INotificationsService notificationsService,
            IComputingAgentResolvingService computingAgentResolvingService,
            ISpacesManager spacesManager)
        {
            _eventBusPipe = eventBusPipe;
            _computationsCollection = computationsCollection;
            _computationsMailboxService = computationsMailboxService;
            _notificationsService = notificationsService;
            _computingAgentResolvingService = computingAgentResolvingService;
            _spacesManager = spacesManager;
            // Registration happens inside the constructor, so building the service is enough to
            // start receiving mailbox messages.
            _computationsMailboxService.SetConsumer(this);
        }

        /// <summary>
        /// Dispatches on the message's runtime type, and the first matching case wins. Messages of
        /// any other type, or with an id that is not in the collection, are ignored without error.
        /// </summary>
        public async Task HandleAsync(ComputationMessageBase evt)
        {
            switch (evt)
            {
                case AgentRunSessionReportEvent e:
                    // A report with no computation id cannot be matched to a computation, so it is
                    // dropped.
                    if (e.RunSessionEvent.ComputationId == null)
                        break;

                    if (_computationsCollection.TryGet(e.RunSessionEvent.ComputationId,
                        out var computationSession))
                    {
                        // Each report kind goes to its own handler; report kinds not listed here
                        // are ignored.
                        switch (e.RunSessionEvent)
                        {
                            case RunSessionEvent.Started started:
                                OnRunSession_Started(computationSession, started);
                                break;
                            case RunSessionEvent.ActionCompleted actionCompleted:
                                OnRunSession_ActionCompleted(computationSession, actionCompleted);
                                break;
                            case RunSessionEvent.StatusTextChanged statusText:
                                OnRunSession_StatusTextOccured(computationSession, statusText);
                                break;
                            case RunSessionEvent.Stopped stopped:
                                // Only the Stopped handler returns a Task, and it is awaited so
                                // the finishing path completes before the next message is handled.
                                await OnRunSession_Stopped(computationSession, stopped);
                                break;
                            case RunSessionEvent.StartFailed startFailed:
                                OnRunSession_StartFailed(computationSession, startFailed);
                                break;
                        }
                    }

                    break;

                case AgentStoppedEvent agentStoppedEvent:
                    // Each computation need to compare the AgentIntanceId only because of each
                    // agent instance has uniq hostname per service instance.
                    // It mean every running agent instance has uniq id among each others.

                    foreach (var currentComputationKeyValue in _computationsCollection.AllActiveEntities())
                    {
                        // Only Running, Starting and Stopping states hold an agent; computations
                        // in any other state are skipped.
                        var computationSession = currentComputationKeyValue.Value;
                        switch (computationSession.ComputationState)
                        {
                            case ComputationState.Running stateRunning:
                                // A matching agent gets a synthetic Stopped report with a Failure
                                // state that wraps the agent's exception, so the computation
                                // finishes exactly as if the agent had reported the failure. For
                                // example, two computations running on the stopped instance each
                                // get their own Failure.
                                if (stateRunning.ComputingAgent.AgentInstanceId == agentStoppedEvent.AgentInstanceId)
                                {
                                    await OnRunSession_Stopped(computationSession,
                                        new RunSessionEvent.Stopped(DateTime.UtcNow,
                                            stateRunning.RunSessionToken, computationSession.ComputationId,
                                            new RunSessionStateModel.Failure(new MorphError[]
                                            {
                                                new MorphError(
                                                    new Error(agentStoppedEvent.Exception)
                                                )
                                            }))
                                    );
                                }

                                break;

                            case ComputationState.Starting stateStarting:
                                if (stateStarting.ComputingAgent.AgentInstanceId == agentStoppedEvent.AgentInstanceId)
                                {
                                    await OnRunSession_Stopped(computationSession,
                                        new RunSessionEvent.Stopped(DateTime.UtcNow,
                                            stateStarting.RunSessionToken, computationSession.ComputationId,
                                            new RunSessionStateModel.Failure(new MorphError[]
                                            {
                                                new MorphError(new Error(agentStoppedEvent.Exception))
                                            }))
                                    );
                                }

                                break;

                            case ComputationState.Stopping stateStopping:
                                if (stateStopping.ComputingAgent.AgentInstanceId == agentStoppedEvent.AgentInstanceId)
                                {
                                    await OnRunSession_Stopped(computationSession,
                                        new RunSessionEvent.Stopped(DateTime.UtcNow,
                                            stateStopping.RunSessionToken, computationSession.ComputationId,
                                            new RunSessionStateModel.Failure(new MorphError[]
                                            {
                                                new MorphError(new Error(agentStoppedEvent.Exception))
                                            }))
                                    );
                                }

                                break;
                        }
                    }

                    break;
                // The computation id comes from the base message type, and the inner switch then
                // picks the concrete subtype; other session message subtypes do nothing.
                case ComputationSessionMessage csm:
                    if (_computationsCollection.TryGet(csm.ComputationId, out var computation))
                    {
                        switch (evt)
                        {
                            case ResultUploadedInResultManagerEvent resultUploadedInResultManagerEvent:
                                ResultUploadedInResultManagerEventHandler(computation,
                                    resultUploadedInResultManagerEvent);
                                break;
                            case UserRequestedComputationCancellation userRequestedComputationCancellation:
                                await UserRequestedComputationCancellationEventHandler(computation,
                                    userRequestedComputationCancellation);
                                break;
                        }
                    }

                    break;
                case RequestedComputationStartingMessage requestedComputationStarting:
                    await RequestedComputationStartingMessageEventHandler(requestedComputationStarting);

                    break;
            }
        }

        /// <summary>
        /// Logs the exception with the message's type name and returns a completed task, so the
        /// exception goes no further from here.
        /// </summary>
        public Task HandleException(ComputationMessageBase value, Exception ex)
        {
            _eventBusPipe.LogException(ex, "Error during " + value.GetType().Name + " message handling");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Resolves an agent for the requested space, asks it to start a run session, and only then
        /// records the Starting state with the returned token and agent.
        /// </summary>
        private async Task RequestedComputationStartingMessageEventHandler(
            RequestedComputationStartingMessage requestedComputationStarting)
        {
            // This check sits outside the try, so a null message throws to the caller instead of
            // becoming a failed computation.
            if (requestedComputationStarting == null)
                throw new ArgumentNullException(nameof(requestedComputationStarting));

            try
            {
                var computation = requestedComputationStarting.Computation;
                var computingAgent = _computingAgentResolvingService.ResolveAgent(requestedComputationStarting.ServerSpace);

                var runSessionStartResponse = await computingAgent.RunSessions.Start(new RunSessionStartRequest
                {
                    ProjectPath = computation.ProjectDetails.ProjectPath,
                    Parameters = computation.Parameters,
                    ComputationId = computation.ComputationId,
                    Options = requestedComputationStarting.SessionOptions,
                    RepositoryToken = computation.RepositoryToken
                });

                // The token and agent stored here are what cancellation and agent-shutdown
                // handling later read from the Starting state.
                computation.SetStartingState(runSessionStartResponse.RunSessionToken, computingAgent);
            }
            catch (Exception ex)
            {
                // Any failure while resolving the agent or starting the session finishes the
                // computation with one error that wraps the exception, and the Starting state is
                // never set.
                TriggerRunSessionFinishedEvent(
                    requestedComputationStarting.Computation,
                    ComputationResult.NewFailure(new[] {new MorphError(new Error(ex))}));
            }
        }

        private async Task UserRequestedComputationCancellationEventHandler(
            Computation computation, UserRequestedComputationCancellation userRequestedComputationCancellation)
        {
            // The cancel call to the agent comes first, so the Stopping state is set and announced
            // only if that call returns without throwing. Stopping keeps the same token and agent,
            // so a later agent shutdown can still match it.
            async Task ProcessStateRunningOrStarting(
                IComputingAgent computingAgent, string runSessionToken)
            {
                await computingAgent.RunSessions.Cancel(runSessionToken);
                var computationState = computation.SetStoppingState(runSessionToken, computingAgent);
                _notificationsService.ComputationStateChanged(computation, computationState);
            }

            // Only Running and Starting computations can be cancelled; a request in any other
            // state, such as Stopping or finished, changes nothing.
            switch (computation.ComputationState)
            {
                case Running stateRunning:
                    await ProcessStateRunningOrStarting(stateRunning.ComputingAgent, stateRunning.RunSessionToken);
                    break;

                case Starting stateStarting:
                    await ProcessStateRunningOrStarting(stateStarting.ComputingAgent, stateStarting.RunSessionToken);
                    break;
            }
        }

        private void ResultUploadedInResultManagerEventHandler(Computation computation,
            ResultUploadedInResultManagerEvent resultUploadedInResultManagerEvent)
        {
            switch (computation.ComputationState)
            {
                // The result token is stored only when the computation is waiting for its result;
                // in other states the upload changes nothing here, though the task notification
                // below still runs.
                case FinishedResultPending _:
                    computation.SetFinishedResultReady(resultUploadedInResultManagerEvent.ResultObtainingToken);
                    _notificationsService.ComputationDisappeared(computation);

                    break;
            }

            // For computations started by a regular task, clients receive the job together with
            // the current count of active computations for that space and source. Nothing is sent
            // if the space or the job is not found.
            if (computation.RunSessionSourceType is RunSessionSourceType.RegularTask rt)
            {
                var space = _spacesManager.GetSpace(computation.SpaceName);
                if (space != null)
                {
                    space.SpaceTasks.GetJobById(rt.id)
                        .MatchSome(job =>
                        {
                            _notificationsService.TasksUpdated(space, job,
                                _computationsCollection.GetActiveCountPerEventSource(space.NameNormalized,
                                    computation.RunSessionSourceType));
                        });
                }
            }
        }

        /// <summary>
        /// Maps the start-failure reason to a result: Cancelled becomes Canceled, Failure keeps its
        /// errors, and any other reason becomes one generic error.
        /// </summary>
        private void OnRunSession_StartFailed(
            Computation computation, RunSessionEvent.StartFailed startFailed)
        {
            try
            {
                ComputationResult computationResult = null;
                switch (startFailed.Reason)
                {
                    case StartFailedReason.Cancelled _:
                        computationResult = ComputationResult.Canceled;
                        break;

                    case StartFailedReason.Failure failure:
                        computationResult = ComputationResult.NewFailure(failure.Errors);
                        break;

                    default:
                        var error = new Error("Task StartFailed with wrong state.",
                            Location.Of("JobTriggeringService"));
                        computationResult = ComputationResult.NewFailure(new[] {new MorphError(error)});
                        break;
                }

                TriggerRunSessionFinishedEvent(computation, computationResult);
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so a failure here does not reach
                // HandleAsync.
                _eventBusPipe.LogException(ex, "Job StartFailed HANDLER failed ");
            }
        }

        /// <summary>
        /// Runs synchronously but returns a Task so both report handling and agent-shutdown
        /// handling can await it.
        /// </summary>
        private Task OnRunSession_Stopped(Computation computation,
            RunSessionEvent.Stopped stopped)
        {
            try
            {
                ComputationResult computationResult = null;
                // Canceled maps to Canceled, Success maps to a success with no result cache, and
                // Failure keeps its errors. Any other state becomes one error whose text includes
                // that state's ToString value.
                switch (stopped.State)
                {
                    case RunSessionStateModel.Canceled _:
                        computationResult = ComputationResult.Canceled;
                        break;
                    case RunSessionStateModel.Success success:
                        computationResult = ComputationResult.NewSuccess(FSharpOption<ResultCache>.None);
                        break;
                    case RunSessionStateModel.Failure failure:
                        computationResult = ComputationResult.NewFailure(failure.Errors);
                        break;
                    default:
                        var unknownResultStateValue = stopped.State.ToString();
                        var error = new Error($"Task finished with wrong state {unknownResultStateValue}.",
                            Location.Of("JobTriggeringService"));
                        computationResult = ComputationResult.NewFailure(new[] {new MorphError(error)});
                        break;
                }

                TriggerRunSessionFinishedEvent(computation, computationResult);
            }
            catch (Exception ex)
            {
                _eventBusPipe.LogException(ex, "Job STOPPED HANDLER failed ");
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// The finished event is built before the state changes, so it captures the statuses,
        /// warnings, counts and parameters the computation holds at that point.
        /// </summary>
        private void TriggerRunSessionFinishedEvent(Computation computation, ComputationResult computationResult)
        {
            var computationFinishedEvent = new ComputationFinishedEvent(
                computation.TaskSecurityContext, computation.ProjectDetails, computation.RunSessionSourceType,
                computation.SpaceName, computation.GetRecentStatuses(), computationResult,
                computation.Parameters, computation.StartTimestamp,
                computation.GetRecentWarnings(), computation.TotalWarningsCount,
                computation.WorkerDetails, computation.TotalStatusesCount, computation.ComputationId);

            // The state returned here is the one passed to the notification, so clients see the
            // result-pending state, and only a later result-uploaded message moves it to
            // result-ready.
            var newComponentState = computation.SetFinishedResultPending();

            _notificationsService.ComputationStateChanged(computation, newComponentState);

            // The event is enqueued last, after the computation's state and the clients already
            // show it as finished.
            _eventBusPipe.EnqueueEvent(computationFinishedEvent);
        }

        private void OnRunSession_StatusTextOccured(Computation computation,
            RunSessionEvent.StatusTextChanged statusText)
        {
            try
            {
                // The status is recorded on the computation before it is pushed to clients; any
                // exception in either step is swallowed and the message is still handled.
                computation.AddStatusText(statusText.Timestamp, statusText.StatusText);
                _notificationsService.ComputationStatusTextChanged(computation, statusText.StatusText);
            }
            catch (Exception)
            {
            }
        }

        private void OnRunSession_ActionCompleted(
            Computation computation, RunSessionEvent.ActionCompleted actionCompleted)
        {
            try
            {
                // Each warning is recorded with the action's own timestamp rather than the time of
                // arrival.
                if (actionCompleted.Warnings.Count > 0)
                    foreach (var warning in actionCompleted.Warnings)
                        computation.AddWarning(actionCompleted.Timestamp, warning);
            }
            catch (Exception)
            {
            }
        }

        private void OnRunSession_Started(Computation computation,
            RunSessionEvent.Started started)
        {
            try
            {
                // Converts the nullable last-write time to an F# option: a value becomes
                // Some(value), and a missing value becomes None.
                computation.SetProjectModifiedTimestamp(started.FileLastWriteTimeUtc.HasValue
                    ? FSharpOption<DateTime>.Some(started.FileLastWriteTimeUtc.Value)
                    : FSharpOption<DateTime>.None);
                // The modified timestamp and the warnings are recorded whatever the current state,
                // before any state transition.
                foreach (var warning in started.Warnings)
                    computation.AddWarning(started.Timestamp, warning);

                // Only a Starting computation moves to Running, keeping its token and agent. A
                // Started report that arrives in any other state, for example Stopping after a
                // cancel, only records the timestamp and warnings.
                switch (computation.ComputationState)
                {
                    case Starting stateStarting:
                        var newComputationState = computation.SetRunningState(stateStarting.RunSessionToken,
                            stateStarting.ComputingAgent);
                        _notificationsService.ComputationStateChanged(computation, newComputationState);
                        break;
                }
            }
            catch (Exception ex)
            {
                _eventBusPipe.LogException(ex, "OnRunSession STARTED HANDLER failed ");
            }
        }
    }
}
