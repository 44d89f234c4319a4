/*
 * Identifies an issue by space name and ID, without issue data.
 */
namespace Morph.Server.Dto.SignalR.Notifications
{
    public sealed class IssueDeletedNotification
    {
        public string SpaceName { get; set; }
        public string IssueId { get; set; }
    }
}
