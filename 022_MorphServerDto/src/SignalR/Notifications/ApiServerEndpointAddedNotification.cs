/*
 * Pairs a space name with an endpoint DTO; both are plain settable properties.
 */
using Morph.Server.Dto.V1.CustomApiServer.Endpoints;

namespace Morph.Server.Dto.SignalR.Notifications
{
    public sealed class ApiServerEndpointAddedNotification
    {
        public string SpaceName { get; set; }
        public ApiServerEndpointDto Endpoint { get; set; }
    }
}
