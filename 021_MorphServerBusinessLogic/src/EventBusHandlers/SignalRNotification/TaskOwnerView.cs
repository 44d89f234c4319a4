/*
 * Resolves the owner view for a task notification, turning any lookup failure into a logged skip
 * instead of an exception.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using ServerJob = Morph.Server.FSLogic.Models.ServerJob;

namespace Morph.Server.BusinessLogic.EventBusHandlers.SignalRNotification;

internal static class TaskOwnerView
{
    public static bool TryResolve(
        IOwnerPresentationService presentation,
        IEventBusPipe pipe,
        IServerSpace space,
        ServerJob task,
        out FSharpOption<OwnerView> ownerView)
    {
        ArgumentNullException.ThrowIfNull(space);
        ArgumentNullException.ThrowIfNull(task);

        try
        {
            // Any exception from the presentation service is caught below, so the caller only has
            // to check the return value.
            ownerView = presentation.ResolveOne(task.Owner);
            return true;
        }
        catch (Exception ex)
        {
            pipe.LogException(ex,"Task notification skipped: owner lookup failed for task " +
                                 $"{task.ID} in space '{space.NameNormalized}'");
            // The out parameter must be set on every path; null is how F# represents None for an
            // option.
            ownerView = null;
            return false;
        }
    }
}
