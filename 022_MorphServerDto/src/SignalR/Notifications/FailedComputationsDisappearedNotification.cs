/*
 * Names a space and an array of failed computation IDs, so one instance can cover many.
 */
namespace Morph.Server.Dto.SignalR.Notifications
{
    public sealed class FailedComputationsDisappearedNotification
    {
        public string SpaceName { get; set; }
        public string[] FailedComputationsIds { get; set; }
    }
}
