/*
 * Wraps one RAM usage DTO and carries no space name.
 */
using Morph.Server.Dto.V1.Server;

namespace Morph.Server.Dto.SignalR.Notifications
{
    public sealed class ComputerRamUsageUpdatedNotification
    {
        public ComputerRamUsageDto RamUsage { get; set; }
    }
}
