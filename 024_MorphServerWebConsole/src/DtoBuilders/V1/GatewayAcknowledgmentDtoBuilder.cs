/*
 * Converts webhook acknowledgment traffic between API DTOs and gateway models in both directions.
 * ToModel turns an incoming request DTO into a model request together with the endpoint link that
 * carries the webhook id and secret key, and it maps each acknowledgment's text signal to Ack or
 * Nack. The public ToDto maps the gateway's per-message results back into a response DTO, passing
 * each item to the private overload, which calls MapPayload to turn the result case into a string
 * name plus an optional message and code. No state is shared between calls, and the mappings can
 * run in any order.
 */
using System;
using System.Linq;
using Morph.Server.Dto.V1.WebHooks;
using Morph.FSContracts;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class GatewayAcknowledgmentDtoBuilder
    {
        /// <summary>
        /// Returns a pair so the caller gets both the model request and the endpoint identity from
        /// one DTO; a null dto throws before anything is read.
        /// </summary>
        public static (WebHookAcknowledgeMessagesRequest, GatewayEndpointLink) ToModel(WebHookAcknowledgeMessagesRequestDto dto)
        {
            if (dto is null) throw new ArgumentNullException(nameof(dto));

            // A null Acknowledgments list becomes an empty array rather than null, so the model
            // request always holds an array; for example, a DTO with no list yields zero
            // acknowledgments.
            var acks =
                dto.Acknowledgments?.Select(ToDto)?.ToArray() ??
                Array.Empty<WebHookMessageAcknowledgment>();

            var wrapper = new WebHookAcknowledgeMessagesRequest(
                acknowledgments: acks,
                sessionId: dto.SessionId
            );
            var link = new GatewayEndpointLink(dto.WebHookEndpointId, dto.WebHookSecretKey);

            return (wrapper, link);
        }

        /// <summary>
        /// Only "ACK" in any casing gives Ack, and every other value becomes Nack, including null,
        /// "nack" and unrelated text; for example, "ack" gives Ack and "OK" gives Nack.
        /// </summary>
        private static WebHookMessageAcknowledgment ToDto(WebHookMessageAcknowledgmentDto dto)
        {
            var ack = string.Equals(dto.AcknowledgmentSignal, "ACK", StringComparison.OrdinalIgnoreCase)
                ? AcknowledgmentSignal.Ack
                : AcknowledgmentSignal.Nack;

            return new WebHookMessageAcknowledgment(
                messageId: dto.MessageId,
                signal: ack
            );
        }

        /// <summary>
        /// Items are mapped in their original order; a null model throws here, and a null item
        /// throws in the private overload below.
        /// </summary>
        public static WebHookAcknowledgeMessagesResponseDto ToDto(AcknowledgeMessagesResult model)
        {
            if (model is null) throw new ArgumentNullException(nameof(model));

            return new WebHookAcknowledgeMessagesResponseDto
            {
                Values = model.Values.Select(ToDto).ToArray()
            };
        }

        private static WebHookMessageAcknowledgmentResultItemDto ToDto(WebHookMessageAcknowledgmentResultItem modelItem)
        {
            if (modelItem is null) throw new ArgumentNullException(nameof(modelItem));

            var payload = MapPayload(modelItem.AcknowledgmentResult);

            return new WebHookMessageAcknowledgmentResultItemDto
            {
                MessageId = modelItem.MessageId,
                Payload = payload
            };
        }

        /// <summary>
        /// Patterns are tried from top to bottom. The Is… flag checks cover cases that carry no
        /// data, while the two type patterns pull out fields: InternalGatewayError copies its
        /// message, and UnknownGatewayMessageResult copies its code and its message, which becomes
        /// null when the option is empty. Any case not listed here throws NotSupportedException,
        /// and that exception fails the mapping of the whole response.
        /// </summary>
        private static WebHookMessageAcknowledgmentResultPayloadDto MapPayload(WebHookMessageAcknowledgmentResultType rt) =>
            rt switch
            {
                _ when rt.IsInvalidWebhook =>
                    new WebHookMessageAcknowledgmentResultPayloadDto
                    {
                        AcknowledgmentResult = "InvalidWebhook"
                    },

                _ when rt.IsSuccessAck =>
                    new WebHookMessageAcknowledgmentResultPayloadDto
                    {
                        AcknowledgmentResult = "SuccessAck"
                    },

                _ when rt.IsSuccessNack =>
                    new WebHookMessageAcknowledgmentResultPayloadDto
                    {
                        AcknowledgmentResult = "SuccessNack"
                    },

                WebHookMessageAcknowledgmentResultType.InternalGatewayError igeFs =>
                    new WebHookMessageAcknowledgmentResultPayloadDto
                    {
                        AcknowledgmentResult = "InternalGatewayError",
                        Message = igeFs.message
                    },

                _ when rt.IsInvalidStatusRequested =>
                    new WebHookMessageAcknowledgmentResultPayloadDto
                    {
                        AcknowledgmentResult = "InvalidStatusRequested"
                    },

                _ when rt.IsMessageNotFound =>
                    new WebHookMessageAcknowledgmentResultPayloadDto
                    {
                        AcknowledgmentResult = "MessageNotFound"
                    },

                WebHookMessageAcknowledgmentResultType.UnknownGatewayMessageResult ugmrFs =>
                    new WebHookMessageAcknowledgmentResultPayloadDto
                    {
                        AcknowledgmentResult = "UnknownGatewayMessageResult",
                        Message = OptionExt.Match(ugmrFs.message, x => x, () => null),
                        Code = ugmrFs.code
                    },

                _ when rt.IsInvalidPopDateIsNull =>
                    new WebHookMessageAcknowledgmentResultPayloadDto
                    {
                        AcknowledgmentResult = "InvalidPopDateIsNull"
                    },

                _ => throw new NotSupportedException(
                         "Unknown type of WebHookMessageAcknowledgmentResultItem when trying to map it to dto")
            };
    }
}
