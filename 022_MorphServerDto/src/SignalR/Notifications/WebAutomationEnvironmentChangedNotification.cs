/*
 * Carries only the space name, with no environment details.
 */
namespace Morph.Server.Dto.SignalR.Notifications
{
    public sealed class WebAutomationEnvironmentChangedNotification
    {
        public string SpaceName { get; set; }
    }
}
