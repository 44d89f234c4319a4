/*
 * Wraps one spaces dashboard DTO in a single settable property.
 */
using Morph.Server.Dto.V1.Admin.Spaces;

namespace Morph.Server.Dto.SignalR.Notifications
{
    public sealed class SpacesDashboardChangedNotification
    {
        public SpacesDashboardDto Dashboard { get; set; }
    }
}
