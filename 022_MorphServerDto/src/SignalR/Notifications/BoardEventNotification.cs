/*
 * Pairs a space name with one board event DTO in settable properties.
 */
using Morph.Server.Dto.Boards;

namespace Morph.Server.Dto.SignalR.Notifications
{
    public sealed class BoardEventNotification
    {
        public string SpaceName { get; set; }
        public BoardEventDto BoardEvent { get; set; }
    }
}
