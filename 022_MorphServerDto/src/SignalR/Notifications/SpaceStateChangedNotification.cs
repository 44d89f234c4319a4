/*
 * Pairs a space name with one document patch from the endpoints namespace.
 */
using Morph.Server.Dto.V1.CustomApiServer.Endpoints;

namespace Morph.Server.Dto.SignalR.Notifications
{
    public sealed class SpaceStateChangedNotification
    {
        public string SpaceName { get; set; }
        public DocumentPatch DocumentPatch { get; set; }
    }
}
