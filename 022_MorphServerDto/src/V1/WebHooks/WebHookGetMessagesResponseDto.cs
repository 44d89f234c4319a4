/*
 * Returned message envelopes, empty by default, plus a PopResult string.
 */
using Newtonsoft.Json;
using Morph.Server.Dto;

namespace Morph.Server.Dto.V1.WebHooks;

public sealed class WebHookGetMessagesResponseDto
{
    public WebHookMessageEnvelopeDto[] Values { get; set; } = [];
    public string PopResult { get; set; }
}
