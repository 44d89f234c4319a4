/*
 * Decides whether a finished computation is retried or finalized. A failure with a blank
 * UploadContextId asks the computation's retry strategy for a delay. If a delay is given, the
 * computation moves to RetryPending and a timer later enqueues a fresh start request into the
 * mailbox. Every other outcome goes through TriggerComputationFinished, which builds a
 * ComputationFinishedEvent, sets the finished-result-pending state and queues the event. Each
 * state change is signalled through SignalNotification.
 */
using System;
using System.Threading.Tasks;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers.RunSessionMessagesHandlers;

public static class ComputationRetryDecisionMakerHelper
{
    public static void HandleFinishedComputation(Computation computation,
        ComputationResult computationResult,
        IEventBusPipe eventBusPipe,
        IComputationsMailboxService computationsMailboxService)
    {
        // Only failures are retried, and only when no upload context is attached. A non-blank
        // UploadContextId sends even a failure straight to finishing.
        if (computationResult.IsFailure && string.IsNullOrWhiteSpace(computation.UploadContextId))
        {
            var maybeRetry = computation.RetryStrategy.NextRetryIn();
            if (OptionExt.IsSome(maybeRetry))
            {
                var newState = computation.SetRetryPendingState(DateTime.UtcNow + maybeRetry.Value);
                computation.SignalNotification.ComputationStateChanged(computation, newState);

                var delayValue = maybeRetry.Value;
                // The timer delay is never below one second, while the pending timestamp above
                // keeps the raw value. For example, 30 s stays 30 s, and 0 or -5 s becomes 1 s.
                if (delayValue <= TimeSpan.Zero) delayValue = TimeSpan.FromSeconds(1);
                Task.Delay(delayValue).ContinueWith(t =>
                {
                    // The state is checked again when the timer fires. If a cancellation has
                    // finalized the computation in the meantime, no restart is enqueued.
                    if (computation.ComputationState is ComputationState.RetryPending)
                    {
                        computationsMailboxService.Enqueue(new StartComputationMessageRequest(computation, StartComputationMessageRequest.ReasonType.Retrying));
                    }
                });
                return;
            }
        }
        TriggerComputationFinished(computation, computationResult, eventBusPipe);
    }

    private static void TriggerComputationFinished(Computation computation,
        ComputationResult computationResult,
        IEventBusPipe eventBusPipe)
    {
        var @event = new ComputationFinishedEvent(computation.InitiatorContext,
            computation.ProjectDetails,
            computation.RunSessionSourceType,
            computation.SpaceName,
            computation.GetRecentStatuses(),
            computationResult,
            computation.Parameters,
            computation.StartTimestamp,
            computation.GetRecentWarnings(),
            computation.TotalWarningsCount,
            computation.WorkerDetails,
            computation.TotalStatusesCount,
            computation.ComputationId,
            OptionExt.SomeIfNotNull(computation.UploadContextId),
            computation.EventSource);

        // The job is attached to the event before the state is set and the event is queued.
        @event.SetServerJob(computation.ServerJob);
        var newState = computation.SetFinishedResultPending(@event.Timestamp);
        computation.SignalNotification.ComputationStateChanged(computation, newState);
        eventBusPipe.EnqueueEvent(@event);
    }
}
