/*
 * Handles a user's request to cancel or dismiss a computation, with one method per source type.
 * Running or Starting computations are cancelled on their agent and moved to Stopping. Regular
 * tasks and catalog items also publish a canceled event. A regular task waiting to retry is
 * finalized through the shared finished handler. For the other source types, a computation already
 * in Success, Failure or TimedOut is dismissed by removing it from the collection. Regular and web
 * tasks first let the upload cancellation strategy claim the request.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers.RunSessionMessagesHandlers;
using Morph.Server.BusinessLogic.Services.ComputationServices.Uploads;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers;

public sealed class UserRequestedComputationCancellationOrDismissEventHandler :
    ComputationSourceDependedMessageHandler<
        UserRequestedComputationCancellationOrDismiss>
{
    private readonly IEventBusPipe<UserRequestedComputationCancellationOrDismissEventHandler> _eventBusPipe;
    private readonly IComputationsCollection _computationsCollection;
    private readonly IUploadCancellationStrategy _uploadCancellationStrategy;
    private readonly IRunSessionFinishedGenericHandler _runSessionFinishedGenericHandler;

    public UserRequestedComputationCancellationOrDismissEventHandler(
        IEventBusPipe<UserRequestedComputationCancellationOrDismissEventHandler> eventBusPipe,
        IComputationsCollection computationsCollection,
        IUploadCancellationStrategy uploadCancellationStrategy,
        IRunSessionFinishedGenericHandler runSessionFinishedGenericHandler)
    {
        _eventBusPipe = eventBusPipe;
        _computationsCollection = computationsCollection;
        _uploadCancellationStrategy = uploadCancellationStrategy;
        _runSessionFinishedGenericHandler = runSessionFinishedGenericHandler;
    }

    /// <summary>
    /// The agent's cancel call runs first and the Stopping state is set afterwards. If the cancel
    /// call throws, the state stays unchanged, no change is signalled, and the caller publishes no
    /// canceled event.
    /// </summary>
    private async Task stop(Computation computation, IComputingAgent computingAgent)
    {
        await computingAgent.RunSessionsClient.Cancel(computation.ComputationId);
        var newState = computation.SetStoppingState(computingAgent);
        computation.SignalNotification.ComputationStateChanged(computation, newState);
    }

    protected sealed override async Task HandleTaskComputationAsync(Computation computation,
        UserRequestedComputationCancellationOrDismiss message,
        RunSessionSourceType.RegularTask task)
    {
        // When the upload strategy applies, it handles the request entirely, and none of the state
        // cases below run.
        if (await _uploadCancellationStrategy.IsApplicable(computation, message, CancellationToken.None))
        {
            await _uploadCancellationStrategy.CancelAsync(computation, message, CancellationToken.None);
        }
        else
        {
            // States not matched here, including finished ones, are left untouched. Unlike the
            // other source types, this switch never removes a finished regular task from the
            // collection.
            switch (computation.ComputationState)
            {
                case ComputationState.Running runningState:
                    await stop(computation, runningState.ComputingAgent);
                    // The TaskCanceledEvent is queued only after the stop succeeds. It identifies
                    // the task by its id together with the request's space and initiator.
                    _eventBusPipe.EnqueueEvent(new TaskCanceledEvent(message.InitiatorContext,
                        message.ServerSpace,
                        task.id, computation.ProjectDetails));
                    break;
                case ComputationState.Starting startingState:
                    await stop(computation, startingState.ComputingAgent);
                    _eventBusPipe.EnqueueEvent(new TaskCanceledEvent(message.InitiatorContext,
                        message.ServerSpace,
                        task.id,
                        computation.ProjectDetails));
                    break;
                // A retry-pending computation has no live session to cancel. A synthetic Finished
                // event with a Canceled state goes through the shared handler, which yields a
                // Canceled result, skips the retry and sets the finished-result-pending state.
                // Because the state has left RetryPending, the delayed retry callback then
                // enqueues nothing.
                case ComputationState.RetryPending:
                    {
                        await _runSessionFinishedGenericHandler.HandleAsync(computation, new
                            BusinessLogic.ComputingAgentsProviders.Model.RunSession.RunSessionEvent.Finished(DateTime.UtcNow,
                                computation.ComputationId,
                                new BusinessLogic.ComputingAgentsProviders.Model.RunSession.RunSessionStateModel.Canceled()));

                        _eventBusPipe.EnqueueEvent(new TaskCanceledEvent(message.InitiatorContext,
                            message.ServerSpace,
                            task.id,
                            computation.ProjectDetails));
                        break;
                    }
            }
        }
    }

    /// <summary>
    /// Web tasks publish no canceled event. Beyond stopping, a request on a finished web task
    /// dismisses it.
    /// </summary>
    protected override async Task HandleWebTaskComputationAsync(Computation computation,
        UserRequestedComputationCancellationOrDismiss message,
        RunSessionSourceType.WebTask webTask)
    {
        if (await _uploadCancellationStrategy.IsApplicable(computation, message, CancellationToken.None))
        {
            await _uploadCancellationStrategy.CancelAsync(computation, message, CancellationToken.None);
        }
        else
        {
            switch (computation.ComputationState)
            {
                case ComputationState.Running runningState:
                    await stop(computation, runningState.ComputingAgent);
                    break;
                case ComputationState.Starting startingState:
                    await stop(computation, startingState.ComputingAgent);
                    break;
                // TryRemove succeeds only for the caller that actually removes the entry. A
                // repeated dismiss request therefore does not raise a second disappearing
                // notification.
                case ComputationState.Success or ComputationState.Failure or ComputationState.TimedOut:
                    if (_computationsCollection.TryRemove(computation.ComputationId, out _))
                    {
                        await computation.SignalNotification.ComputationDisappearingAsync(computation);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Catalog computations skip the upload strategy. Stopped ones publish a
    /// CatalogItemCanceledEvent that also carries the computation's event source.
    /// </summary>
    protected sealed override async Task HandleCatalogComputationAsync(Computation computation,
        UserRequestedComputationCancellationOrDismiss message,
        RunSessionSourceType.Catalog catalog)
    {
        switch (computation.ComputationState)
        {
            case ComputationState.Running runningState:
                await stop(computation, runningState.ComputingAgent);
                _eventBusPipe.EnqueueEvent(new CatalogItemCanceledEvent(message.InitiatorContext,
                    message.ServerSpace,
                    catalog.id,
                    computation.EventSource,
                    computation.ProjectDetails));
                break;
            case ComputationState.Starting startingState:
                await stop(computation, startingState.ComputingAgent);
                _eventBusPipe.EnqueueEvent(new CatalogItemCanceledEvent(message.InitiatorContext,
                    message.ServerSpace,
                    catalog.id,
                    computation.EventSource,
                    computation.ProjectDetails));
                break;
            // Dismissal works as for web tasks: the disappearing notification is awaited only when
            // this call removed the computation.
            case ComputationState.Success or ComputationState.Failure or ComputationState.TimedOut:
                if (_computationsCollection.TryRemove(computation.ComputationId, out _))
                {
                    await computation.SignalNotification.ComputationDisappearingAsync(computation);
                }
                break;
        }
    }

    /// <summary>
    /// SQL queries follow the same stop-or-dismiss pattern as web tasks, without the upload check
    /// and without any canceled event.
    /// </summary>
    protected override async Task HandleSqlQueryComputationAsync(Computation computation,
        UserRequestedComputationCancellationOrDismiss message,
        RunSessionSourceType.SqlQuery sqlQuery)
    {
        switch (computation.ComputationState)
        {
            case ComputationState.Running runningState:
                await stop(computation, runningState.ComputingAgent);
                break;
            case ComputationState.Starting startingState:
                await stop(computation, startingState.ComputingAgent);
                break;
            case ComputationState.Success or ComputationState.Failure or ComputationState.TimedOut:
                if (_computationsCollection.TryRemove(computation.ComputationId, out _))
                {
                    await computation.SignalNotification.ComputationDisappearingAsync(computation);
                }
                break;
        }
    }

    /// <summary>
    /// API endpoint computations are stopped or dismissed exactly like SQL queries, and no canceled
    /// event is published.
    /// </summary>
    protected override async Task HandleCustomApiEndpointAsync(Computation computation,
        UserRequestedComputationCancellationOrDismiss message,
        RunSessionSourceType.APIEndpoint customApiEndpoint)
    {
        switch (computation.ComputationState)
        {
            case ComputationState.Running runningState:
                await stop(computation, runningState.ComputingAgent);
                break;
            case ComputationState.Starting startingState:
                await stop(computation, startingState.ComputingAgent);
                break;
            case ComputationState.Success or ComputationState.Failure or ComputationState.TimedOut:
                if (_computationsCollection.TryRemove(computation.ComputationId, out _))
                {
                    await computation.SignalNotification.ComputationDisappearingAsync(computation);
                }
                break;
        }
    }
}
