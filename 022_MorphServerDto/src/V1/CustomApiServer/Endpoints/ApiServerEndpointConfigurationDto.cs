/*
 * Endpoint configuration that adds a handler, serialized as "handler", to the shared base
 * settings.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.CustomApiServer.Endpoints
{
    public class ApiServerEndpointConfigurationDto : EndpointConfigurationDtoBase
    {
        [JsonProperty("handler")]
        public CustomEndpointHandlerDto Handler { get; set; }
    }
}
