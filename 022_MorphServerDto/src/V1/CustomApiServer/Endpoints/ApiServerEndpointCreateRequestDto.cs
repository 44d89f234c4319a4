/*
 * Create request for an endpoint that adds the handler defining its project and methods to the
 * base create fields.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.CustomApiServer.Endpoints
{
    public class ApiServerEndpointCreateRequestDto : EndpointCreateRequestDtoBase
    {
        /// <summary>
        /// Gets endpoints handler.
        /// </summary>
        public CustomEndpointHandlerDto Handler { get; set; }
    }
}
