/*
 * Wraps a single webhook endpoint processing state value.
 */
namespace Morph.Server.Dto.V1.Admin.WebHookGateway;

public class WebHookEndpointProcessingStatusDto
{
	public WebHookEndpointProcessingStateEnum State { get; set; }
}
