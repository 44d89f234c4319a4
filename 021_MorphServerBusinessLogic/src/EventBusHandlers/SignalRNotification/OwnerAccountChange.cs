/*
 * Decides whether a user account update changes how its owner is shown, and builds the owner view
 * sent afterwards. A missing owner keeps its captured reference but is paired with the Missing
 * state.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.EventBusHandlers.SignalRNotification;

internal static class OwnerAccountChange
{
    public static bool AffectsPresentation(UserAccountUpdatedEvent e)
    {
        OwnerView originalView = e.OriginalUserAccount.ToOwnerView();
        OwnerView updatedView = e.UpdatedUserAccount.ToOwnerView();

        // Only the display name and the presented state count, so other account changes send no
        // notification.
        return originalView.Owner.DisplayName != updatedView.Owner.DisplayName
            || !originalView.State.Presented.Equals(updatedView.State.Presented);
    }

    public static OwnerView ViewAfter(UserAccountUpdatedEvent e) =>
        e.UpdatedUserAccount.ToOwnerView();

    public static OwnerView MissingView(OwnerRef captured) =>
        new(captured, OwnerUserState.Missing);
}
