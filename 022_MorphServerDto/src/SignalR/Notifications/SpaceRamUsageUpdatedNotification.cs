/*
 * Like the computer RAM usage payload, but adds a space name beside the same DTO type.
 */
using Morph.Server.Dto.V1.Server;

namespace Morph.Server.Dto.SignalR.Notifications
{
    public sealed class SpaceRamUsageUpdatedNotification
    {
        public string SpaceName { get; set; }
        public ComputerRamUsageDto RamUsage { get; set; }
    }
}
