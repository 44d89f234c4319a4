/*
 * Wraps one dynamic licenses dashboard DTO in a single settable property.
 */
using Morph.Server.Dto.V1.Admin.DynamicLicenses;

namespace Morph.Server.Dto.SignalR.Notifications
{
    public sealed class DynamicLicensesDashboardChangedNotification
    {
        public DynamicLicensesDashboardDto Dashboard { get; set; }
    }
}
