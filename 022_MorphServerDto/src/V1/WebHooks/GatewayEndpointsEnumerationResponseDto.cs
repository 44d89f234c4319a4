/*
 * Wraps gateway endpoint items. Values has no default, so it may be null.
 */
using Newtonsoft.Json;
using Morph.Server.Dto;

namespace Morph.Server.Dto.V1.WebHooks;

public sealed class GatewayEndpointsEnumerationResponseDto
{
		
    public GatewayEndpointEnumerationItemDto[] Values { get; set; }
}
