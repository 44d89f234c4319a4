/*
 * Same shape as the added variant: a space name plus the whole endpoint DTO.
 */
using Morph.Server.Dto.V1.CustomApiServer.Endpoints;

namespace Morph.Server.Dto.SignalR.Notifications
{
    public sealed class ApiServerEndpointUpdatedNotification
    {
        public string SpaceName { get; set; }
        public ApiServerEndpointDto Endpoint { get; set; }
    }
}
