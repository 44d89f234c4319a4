/*
 * Wraps one run-as accounts dashboard DTO in a single settable property.
 */
using Morph.Server.Dto.V1.Admin.RunAsAccounts;

namespace Morph.Server.Dto.SignalR.Notifications
{
    public sealed class RunAsAccountsDashboardChangedNotification
    {
        public DashboardRunAsAccountsDto Dashboard { get; set; }
    }
}
