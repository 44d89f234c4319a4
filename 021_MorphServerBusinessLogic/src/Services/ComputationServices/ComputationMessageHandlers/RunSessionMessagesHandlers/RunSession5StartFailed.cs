/*
 * Handles a run session that failed to start. The reason is mapped to a ComputationResult and
 * passed to ComputationRetryDecisionMakerHelper, which either schedules a retry or publishes the
 * finished event. Any exception raised along the way is logged, and the handler returns a
 * completed task.
 */
using System.Threading.Tasks;
using Morph.CSContracts.Errors;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers.RunSessionMessagesHandlers;

public class RunSession5StartFailed : ComputationMessageHandler<RunSessionEvent.StartFailed>
{
    private readonly IEventBusPipe<RunSession5StartFailed> _eventBusPipe;
    private readonly IComputationsMailboxService _computationsMailboxService;

    public RunSession5StartFailed(IEventBusPipe<RunSession5StartFailed> eventBusPipe,
        IComputationsMailboxService computationsMailboxService)
    {
        _eventBusPipe = eventBusPipe;
        _computationsMailboxService = computationsMailboxService;
    }

    protected override Task HandleTypedAsync(Computation computation, RunSessionEvent.StartFailed startFailed)
    {
        try
        {
            ComputationResult cr = null;

            // Cancelled becomes a Canceled result, so it never enters the retry path. Failure
            // keeps the agent's errors and may be retried. Any other reason becomes a failure with
            // a generic error, which may also be retried.
            switch (startFailed.Reason)
            {
                case StartFailedReason.Cancelled:
                    cr = ComputationResult.Canceled;
                    break;
                case StartFailedReason.Failure failure:
                    cr = ComputationResult.NewFailure(failure.Errors);
                    break;
                default:
                    var error = new Error($"Task StartFailed with wrong state.", Morph.CSContracts.Locations.Location.Of("JobTriggeringService"));
                    cr = ComputationResult.NewFailure(new MorphError(error));
                    break;
            }

            ComputationRetryDecisionMakerHelper.HandleFinishedComputation(computation,
                cr,
                _eventBusPipe,
                _computationsMailboxService);
        }
        catch (System.Exception e)
        {
            _eventBusPipe.LogException(e, "Job StartFailed HANDLER failed ");
        }

        return Task.CompletedTask;
    }
}
