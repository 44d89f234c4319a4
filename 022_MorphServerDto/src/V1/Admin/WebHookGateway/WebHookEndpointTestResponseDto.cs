/*
 * Result of a webhook endpoint test: the response body and HTTP status code.
 */
namespace Morph.Server.Dto.V1.Admin.WebHookGateway;

public sealed class WebHookEndpointTestResponseDto
{
    public string BodyContent { get; set; }

    public int HttpCode { get; set; }
}
