/*
 * Handles an ActionCompleted event by adding each reported warning to the computation under the
 * event's timestamp. The computation state is not changed. Any exception is swallowed, and the
 * handler returns a completed task.
 */
using System;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers.RunSessionMessagesHandlers;

public class RunSession2ActionCompleted : ComputationMessageHandler<RunSessionEvent.ActionCompleted>
{
    private readonly INotificationsService _notificationsService;
    private readonly IEventBusPipe<RunSession2ActionCompleted> _eventBusPipe;

    public RunSession2ActionCompleted(INotificationsService notificationsService,
        IEventBusPipe<RunSession2ActionCompleted> eventBusPipe)
    {
        _notificationsService = notificationsService;
        _eventBusPipe = eventBusPipe;
    }

    protected override Task HandleTypedAsync(Computation computation, RunSessionEvent.ActionCompleted actionCompleted)
    {
        try
        {
            // All warnings from one action share the same timestamp, the one carried by the event,
            // not the time each warning is added.
            if (actionCompleted.Warnings.Count > 0)
            {
                foreach (var warning in actionCompleted.Warnings)
                    computation.AddWarning(actionCompleted.Timestamp, warning);
            }
        }
        catch (Exception _)
        {
        }

        return Task.CompletedTask;
    }
}
