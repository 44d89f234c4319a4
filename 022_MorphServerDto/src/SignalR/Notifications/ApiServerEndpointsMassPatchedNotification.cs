/*
 * Carries a space name and an array of document patches rather than full endpoint DTOs.
 */
using Morph.Server.Dto.V1.CustomApiServer.Endpoints;

namespace Morph.Server.Dto.SignalR.Notifications
{
    public sealed class ApiServerEndpointsMassPatchedNotification
    {
        public string SpaceName { get; set; }
        public DocumentPatch[] Items { get; set; }
    }
}
