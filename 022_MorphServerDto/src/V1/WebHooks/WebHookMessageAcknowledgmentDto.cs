/*
 * Pairs a message id with the acknowledgment signal string sent for it.
 */
using Newtonsoft.Json;
using Morph.Server.Dto;

namespace Morph.Server.Dto.V1.WebHooks;

public sealed class WebHookMessageAcknowledgmentDto
{
    public string MessageId { get; set; }
    public string AcknowledgmentSignal { get; set; }
}
