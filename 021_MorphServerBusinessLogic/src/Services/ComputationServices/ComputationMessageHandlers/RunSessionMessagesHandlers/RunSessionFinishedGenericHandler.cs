/*
 * Turns the final state of a run session into a ComputationResult and passes it to
 * ComputationRetryDecisionMakerHelper. A success is first run through the computation's Validator,
 * and a failed validation forbids further retries, so that failure is finalized. A success that
 * references a dataset is registered with the result manager before the retry decision.
 * HandleAsync is called by RunSession4Finished and by the cancellation handler for retry-pending
 * computations. Errors are logged, not rethrown.
 */
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers.RunSessionMessagesHandlers;

public class RunSessionFinishedGenericHandler : IRunSessionFinishedGenericHandler
{
    private readonly IEventBusPipe<RunSessionFinishedGenericHandler> _eventBusPipe;
    private readonly IResultManagerService _resultManagerService;
    private readonly IComputationsMailboxService _computationsMailboxService;

    public RunSessionFinishedGenericHandler(
        IEventBusPipe<RunSessionFinishedGenericHandler> eventBusPipe,
        IResultManagerService resultManagerService,
        IComputationsMailboxService computationsMailboxService)
    {
        _eventBusPipe = eventBusPipe;
        _resultManagerService = resultManagerService;
        _computationsMailboxService = computationsMailboxService;
    }

    public async Task HandleAsync(Computation computation, RunSessionEvent.Finished finished)
    {
        try
        {
            ComputationResult cr = null;

            switch (finished.State)
            {
                case RunSessionStateModel.Canceled _:
                    cr = ComputationResult.Canceled;
                    break;
                case RunSessionStateModel.Success successState:
                    cr = ComputationResult.NewSuccess(successState.Payload);
                    // Validation can replace the success with another result. From here on, only
                    // the returned value is used.
                    cr = await computation.Validator.Validate(computation, cr);
                    if (!cr.IsSuccess)
                    {
                        // validation has failed. We should NEVER retry this Computation.
                        computation.RetryStrategy.ForbidRetry();
                    }
                    break;
                case RunSessionStateModel.Failure failure:
                    cr = ComputationResult.NewFailure(failure.Errors);
                    break;
                // An aborted session is reported as a failure, not as a cancellation, so it can
                // still be retried.
                case RunSessionStateModel.Aborted _:
                    var error = new CSContracts.Errors.Error($"Computation was aborted.", CSContracts.Locations.Location.Of("JobTriggeringService"));
                    cr = ComputationResult.NewFailure(new MorphError(error));
                    break;
                // Any state not matched above becomes a failure whose message includes the state's
                // text.
                default:
                    var errorState = finished.State.ToString();
                    var error2 = new CSContracts.Errors.Error($"RunSession finished with the wrong state {errorState}.", CSContracts.Locations.Location.Of("JobTriggeringService"));
                    cr = ComputationResult.NewFailure(new MorphError(error2));
                    break;
            }

            // Only a result that is still a success after validation is registered. Registration
            // happens before the retry helper publishes the finished event.
            if (cr is ComputationResult.Success success)
                TryUpdateResultInManager(computation, success);

            ComputationRetryDecisionMakerHelper.HandleFinishedComputation(computation,
                cr,
                _eventBusPipe,
                _computationsMailboxService);
        }
        catch (System.Exception e)
        {
            _eventBusPipe.LogException(e, $"{nameof(RunSession4Finished)} HANDLER failed ");
        }
    }

    /// <summary>
    /// Registers a dataset-backed success with the result manager; other payload kinds return
    /// without action. Its own try/catch means a registration error is logged and never stops the
    /// retry decision in HandleAsync.
    /// </summary>
    private void TryUpdateResultInManager(Computation computation, ComputationResult.Success success)
    {
        try
        {
            if (success.payload is not ComputationResultSuccessPayload.DatasetRef dsr)
                return;

            _resultManagerService.SetResultSource(dsr.resultId,
                computation.SpaceNameNormalized,
                computation.EventSource);
            // The source is always set, but the track id and item type are written only when the
            // DataTracker reports tracking.
            if (computation.DataTracker.HasTracking)
                _resultManagerService.SetResultMetadata(dsr.resultId,
                    computation.SpaceNameNormalized,
                    computation.DataTracker.ItemTrackId,
                    computation.DataTracker.ItemTypeString);
        }
        catch (System.Exception exception)
        {
            _eventBusPipe.LogException(exception, $"{nameof(TryUpdateResultInManager)} failed");
        }
    }
}
