/*
 * Details of an acknowledgment outcome: a result string, a message text and an integer code.
 */
using Newtonsoft.Json;
using Morph.Server.Dto;

namespace Morph.Server.Dto.V1.WebHooks;

public sealed class WebHookMessageAcknowledgmentResultPayloadDto
{
    public string AcknowledgmentResult { get; set; }
    public string Message { get; set; }
		
    public int Code { get; set; }
}
