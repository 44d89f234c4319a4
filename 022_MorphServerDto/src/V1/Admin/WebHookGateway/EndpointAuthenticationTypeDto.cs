/*
 * How an endpoint checks callers: none, a header, or a URL parameter.
 */
namespace Morph.Server.Dto.V1.Admin.WebHookGateway;

public enum EndpointAuthenticationTypeDto
{
    None = 0,
    ByHeader = 1,
    ByUrlParameter = 2
}
