/*
 * Test request for a webhook endpoint; the body is capped at 10000 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Admin.WebHookGateway;

public sealed class WebHookEndpointTestRequestDto
{
    [MaxLength(10000)]
    public string BodyContent { get; set; }
}
