/*
 * Same shape as the created variant: a space name and an issue DTO.
 */
using Morph.Server.Dto.Boards;

namespace Morph.Server.Dto.SignalR.Notifications
{
    public sealed class IssueUpdatedNotification
    {
        public string SpaceName { get; set; }
        public IssueDto Issue { get; set; }
    }
}
