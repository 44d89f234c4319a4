/*
 * Identifies a task by space name and ID, without task data.
 */
namespace Morph.Server.Dto.SignalR.Notifications
{
    public sealed class TaskDeletedNotification
    {
        public string SpaceName { get; set; }
        public string TaskId { get; set; }
    }
}
