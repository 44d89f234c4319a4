/*
 * Carries only the space name, with no details of what changed.
 */
namespace Morph.Server.Dto.SignalR.Notifications
{
    public sealed class ApiServerEnvironmentChangedNotification
    {
        public string SpaceName { get; set; }
    }
}
