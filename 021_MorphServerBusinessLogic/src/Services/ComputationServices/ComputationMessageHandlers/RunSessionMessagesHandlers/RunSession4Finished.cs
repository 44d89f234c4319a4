/*
 * Routes a run session's Finished event to the shared IRunSessionFinishedGenericHandler, which
 * turns the final state into a result and decides between retrying and finishing. The cancellation
 * handler calls the same shared handler for computations waiting on a retry, so both paths finish
 * a computation the same way.
 */
using System;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;

namespace Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers.RunSessionMessagesHandlers;

public class RunSession4Finished : ComputationMessageHandler<RunSessionEvent.Finished>
{
    private readonly IRunSessionFinishedGenericHandler _runSessionFinishedGenericHandler;

    public RunSession4Finished(IRunSessionFinishedGenericHandler runSessionFinishedGenericHandler)
    {
        _runSessionFinishedGenericHandler = runSessionFinishedGenericHandler;
    }

    protected override async Task HandleTypedAsync(Computation computation, RunSessionEvent.Finished finished)
    {
        await _runSessionFinishedGenericHandler.HandleAsync(computation, finished);
    }
}
