/*
 * Wraps one admin dashboard DTO in a single settable property.
 */
using Morph.Server.Dto.V1.Admin.AdminDashboard;

namespace Morph.Server.Dto.SignalR.Notifications
{
    public sealed class AdminDashboardChangedNotification
    {
        public AdminDashboardDto Dashboard { get; set; }
    }
}
