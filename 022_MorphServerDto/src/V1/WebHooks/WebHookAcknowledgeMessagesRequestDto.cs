/*
 * Acknowledgment request for one webhook endpoint, carrying its id and secret key. The
 * acknowledgment list starts empty, and SessionId may be null.
 */
using System.ComponentModel.DataAnnotations;
using Morph.Server.Dto.Validators;

namespace Morph.Server.Dto.V1.WebHooks;

public sealed class WebHookAcknowledgeMessagesRequestDto
{
    public string WebHookEndpointId { get; set; }

    public string WebHookSecretKey { get; set; }
    
    public string? SessionId { get; set; }

    public WebHookMessageAcknowledgmentDto[] Acknowledgments { get; set; } = [];
}
