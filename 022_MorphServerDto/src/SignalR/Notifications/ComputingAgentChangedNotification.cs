/*
 * Wraps one computing agent item DTO, a type taken from the RunAsAccounts namespace.
 */
using Morph.Server.Dto.V1.Admin.RunAsAccounts;

namespace Morph.Server.Dto.SignalR.Notifications
{
    public sealed class ComputingAgentChangedNotification
    {
        public DashboardComputingAgentItemDto Agent { get; set; }
    }
}
