/*
 * Acknowledgment outcome for one message, tied to its message id.
 */
namespace Morph.Server.Dto.V1.WebHooks;

public sealed class WebHookMessageAcknowledgmentResultItemDto
{
    public string MessageId { get; set; }
    public WebHookMessageAcknowledgmentResultPayloadDto Payload { get; set; }
}
