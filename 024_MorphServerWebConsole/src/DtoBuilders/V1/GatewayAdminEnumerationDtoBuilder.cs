/*
 * Builds the list-item DTO for a single webhook endpoint by copying its id, name and URL, and
 * throws ArgumentNullException when the endpoint is null.
 */
using System;
using Morph.Server.Dto.V1.WebHooks;
using Morph.Server.FSLogic.Models.WebHookGateway;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class GatewayAdminEnumerationDtoBuilder
    {
        public static GatewayEndpointEnumerationItemDto ToDto(WebHookEndpoint webHookEndpoint)
        {
            if (webHookEndpoint == null) throw new ArgumentNullException(nameof(webHookEndpoint));
            
            return new GatewayEndpointEnumerationItemDto
            {
                Id = webHookEndpoint.Id,
                Name = webHookEndpoint.Name,
                EndpointUrl = webHookEndpoint.Url
            };
        }
    }
}
