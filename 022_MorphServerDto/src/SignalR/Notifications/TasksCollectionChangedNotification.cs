/*
 * Carries only a space name, with no task IDs or data.
 */
namespace Morph.Server.Dto.SignalR.Notifications
{
    public sealed class TasksCollectionChangedNotification
    {
        public string SpaceName { get; set; }
    }
}
