/*
 * Holds acknowledgment result items. Values starts as an empty array.
 */
using Morph.Server.Dto;

namespace Morph.Server.Dto.V1.WebHooks;

public sealed class WebHookAcknowledgeMessagesResponseDto {
    public WebHookMessageAcknowledgmentResultItemDto[] Values { get; set; } = [];
}
