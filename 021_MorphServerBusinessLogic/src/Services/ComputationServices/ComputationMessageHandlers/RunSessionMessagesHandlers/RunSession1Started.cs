/*
 * Handles a run session's Started event. It records the project file's last write time, appends
 * the reported warnings, moves a Starting computation to Running on the same computing agent, and
 * stores the run session id. Exceptions are logged rather than rethrown, and the returned task is
 * already complete.
 */
using System;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers.RunSessionMessagesHandlers;

public class RunSession1Started : ComputationMessageHandler<RunSessionEvent.Started>
{
    private readonly IEventBusPipe<RunSession1Started> _eventBusPipe;

    public RunSession1Started(IEventBusPipe<RunSession1Started> eventBusPipe)
    {
        _eventBusPipe = eventBusPipe;
    }

    protected override Task HandleTypedAsync(Computation computation, RunSessionEvent.Started started)
    {
        try
        {
            var fileLastWriteTimeUtc = started.FileLastWriteTimeUtc;
            // A missing write time is passed as null, which is how FSharpOption represents None.
            computation.SetProjectModifiedTimestamp(fileLastWriteTimeUtc.HasValue
                ? (FSharpOption<DateTime>)fileLastWriteTimeUtc.Value
                : null);

            foreach (var warning in started.Warnings)
                computation.AddWarning(started.Timestamp, warning);

            // Only a computation still in Starting moves to Running. In any other state, the
            // warnings and session id are still recorded, but no state change is signalled.
            if (computation.ComputationState is ComputationState.Starting startingState)
            {
                var newState = computation.SetRunningState(startingState.ComputingAgent);
                computation.SignalNotification.ComputationStateChanged(computation, newState);
            }

            // If an earlier step throws, the run session id is not stored.
            computation.SetRunSessionId(started.RunSessionId);

        }
        catch (System.Exception e)
        {
            _eventBusPipe.LogException(e, "OnRunSession STARTED HANDLER failed ");
        }

        return Task.CompletedTask;
    }
}
