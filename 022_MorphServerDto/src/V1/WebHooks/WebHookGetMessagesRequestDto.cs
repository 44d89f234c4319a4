/*
 * Request to read webhook messages for an endpoint, with a Limit count, a PeekOnly flag and an
 * optional session id.
 */
using System.ComponentModel.DataAnnotations;
using Morph.Server.Dto.Validators;

namespace Morph.Server.Dto.V1.WebHooks;

public sealed class WebHookGetMessagesRequestDto
{
    public string WebHookEndpointId { get; set; }

    public string WebHookSecretKey { get; set; }
		
    public int Limit { get; set; }
		
    public bool PeekOnly { get; set; }
    
    public string? SessionId { get; set; }
}
