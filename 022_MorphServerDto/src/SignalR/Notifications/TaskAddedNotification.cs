/*
 * Pairs a space name with a TaskShortDto for the task.
 */
using Morph.Server.Dto.V1.Tasks;

namespace Morph.Server.Dto.SignalR.Notifications
{
    public sealed class TaskAddedNotification
    {
        public string SpaceName { get; set; }
        public TaskShortDto Task { get; set; }
    }
}
