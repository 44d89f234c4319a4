/*
 * Pairs a space name with the complete issue DTO, not just its ID.
 */
using Morph.Server.Dto.Boards;

namespace Morph.Server.Dto.SignalR.Notifications
{
    public sealed class IssueCreatedNotification
    {
        public string SpaceName { get; set; }
        public IssueDto Issue { get; set; }
    }
}
