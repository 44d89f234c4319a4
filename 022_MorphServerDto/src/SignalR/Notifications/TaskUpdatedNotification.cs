/*
 * Same shape as the added variant: a space name and a TaskShortDto.
 */
using Morph.Server.Dto.V1.Tasks;

namespace Morph.Server.Dto.SignalR.Notifications
{
    public sealed class TaskUpdatedNotification
    {
        public string SpaceName { get; set; }
        public TaskShortDto Task { get; set; }
    }
}
