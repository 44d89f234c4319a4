/*
 * Handles a StatusTextChanged event. The text is appended to the computation's status history
 * under the event's timestamp and then pushed to listeners through SignalNotification. Any
 * exception is swallowed, so the handler always returns a completed task.
 */
using System;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers.RunSessionMessagesHandlers;

public class RunSession3StatusTextOccured : ComputationMessageHandler<RunSessionEvent.StatusTextChanged>
{
    private readonly IEventBusPipe<RunSession3StatusTextOccured> _eventBusPipe;

    public RunSession3StatusTextOccured(IEventBusPipe<RunSession3StatusTextOccured> eventBusPipe)
    {
        _eventBusPipe = eventBusPipe;
    }

    protected override Task HandleTypedAsync(Computation computation, RunSessionEvent.StatusTextChanged statusText)
    {
        try
        {
            // If recording the text throws, no status-change signal is sent.
            computation.AddStatusText(statusText.Timestamp, statusText.StatusText);
            computation.SignalNotification.ComputationStatusTextChanged(computation, statusText.StatusText);
            
        }
        catch (Exception _)
        {
        }

        return Task.CompletedTask;
    }
}
