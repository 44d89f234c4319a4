/*
 * Identifies an endpoint by space name and endpoint ID only, without its data.
 */
namespace Morph.Server.Dto.SignalR.Notifications
{
    public sealed class ApiServerEndpointDeletedNotification
    {
        public string SpaceName { get; set; }
        public string EndpointId { get; set; }
    }
}
