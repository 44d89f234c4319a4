/*
 * Update request for endpoint configuration, carrying a handler alongside the base update fields.
 */
namespace Morph.Server.Dto.V1.CustomApiServer.Endpoints
{
    public class ApiServerEndpointConfigurationUpdateRequestDto : EndpointConfigurationUpdateRequestDtoBase
    {
        public CustomEndpointHandlerDto Handler { get; set; }
    }
}
