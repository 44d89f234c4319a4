/*
 * Carries only a space name, with no web task IDs or data.
 */
namespace Morph.Server.Dto.SignalR.Notifications
{
    public sealed class WebTasksCollectionChangedNotification
    {
        public string SpaceName { get; set; }
    }
}
