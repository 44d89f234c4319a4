/*
 * Translates the webhook message pull API between transport DTOs and internal models. ToModel
 * splits an incoming request into the pull parameters and an endpoint link built from the endpoint
 * id and secret key. ToDto turns the pull result into a response whose PopResult string names the
 * outcome, and for the OK and partial cases it includes the converted message envelopes. Each
 * envelope carries either content or an error message, and header and query dictionaries are
 * flattened into key/value lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.FSContracts;
using Morph.Server.Dto.V1.WebHooks;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class GatewayMessageDtoBuilder
    {
        /// <summary>
        /// Виртуальный контроллер вебхука
        /// Отображает поступающий от веб-интеграторва запрос на внутреннюю модель
        /// </summary>
        public static (WebHookGetMessagesRequest, GatewayEndpointLink) ToModel(
            WebHookGetMessagesRequestDto requestDto)
        {
            if (requestDto == null) throw new ArgumentNullException(nameof(requestDto));
            // The first tuple item holds limit, peek flag and session id; the second holds the
            // endpoint id and secret key.
            return (new WebHookGetMessagesRequest(
                requestDto.Limit, 
                requestDto.PeekOnly, 
                requestDto.SessionId), 
                new GatewayEndpointLink(requestDto.WebHookEndpointId, requestDto.WebHookSecretKey));
        }

        /// <summary>
        /// Виртуальный контроллер вебхука
        /// Отображает внутренную модель в представление
        /// </summary>
        public static WebHookGetMessagesResponseDto ToDto(WebHookGetMessagesResponse model)
        {
            if (model == null) throw new ArgumentNullException(nameof(model));
            // The quota-exceeded and too-many-requests cases carry no messages, so Values keeps
            // its default. The partial result maps its messages exactly like OK and differs only
            // in PopResult. Any other case throws NotSupportedException.
            return model switch
            {
                { IsQuotaExceeded: true } => new WebHookGetMessagesResponseDto
                {
                    PopResult = "QuotaExceeded",
                },
                { IsTooManyRequests: true } => new WebHookGetMessagesResponseDto
                {
                    PopResult = "TooManyRequests",
                },
                WebHookGetMessagesResponse.OK withOk => new WebHookGetMessagesResponseDto
                {
                    PopResult = "OK",
                    Values = withOk.values.Select(ToDto).ToArray(),
                },
                WebHookGetMessagesResponse.PartialResultQuotaExceeded withPartialResult => new WebHookGetMessagesResponseDto
                {
                    PopResult = "PartialResultQuotaExceeded",
                    Values = withPartialResult.values.Select(ToDto).ToArray(),
                },
                _ => throw new NotSupportedException("Not supported type of WebHookGetMessagesResponse in dto builder")
            };
        }

        private static WebHookMessageContentDto ToDto(WebHookMessageContent messageContent)
        {
            if (messageContent == null) throw new ArgumentNullException(nameof(messageContent));
            // Null header, query or path parameter dictionaries become empty lists, and a missing
            // body becomes null rather than an empty string.
            return new WebHookMessageContentDto
            {
                Headers = AsMultipleStingKeyValueItems(messageContent.Headers),
                Path = messageContent.Path,
                BodyBase64 = messageContent.BodyBase64.Match(x => x, () => null),
                HttpMethod = messageContent.HttpMethod,
                PathParameters = AsSingleStingKeyValueItems(messageContent.PathParameters),
                IsBase64Encoded = messageContent.IsBase64Encoded.AsNullable(),
                PushDateTime = messageContent.PushDateTime.AsNullable(),
                QueryStringParameters = AsMultipleStingKeyValueItems(messageContent.QueryStringParameters),
            };
        }
        
        private static WebHookMessageEnvelopeDto ToDto(WebHookMessageEnvelope model)
        {
            if (model == null) throw new ArgumentNullException(nameof(model));
            string? error = null;
            WebHookMessageContentDto? contentDto = null;
            // The ok handler fills contentDto and the error handler fills error; whichever is not
            // called stays null.
            model.WebHookMessageContent.EitherUnit(
                ok => { contentDto = ToDto(ok); },
                err => { error = err.Message; });
            return new WebHookMessageEnvelopeDto
            {
                Id = model.Id,
                ClientId = model.ClientId,
                WebHookId = model.WebHookId,
                Error = error,
                WebHookMessageContent = contentDto,
                HandledDateTime = model.HandledDateTime.AsNullable(),
                PopDateTime = model.PopDateTime.AsNullable(),
                PubicKeyHash = model.PubicKeyHash,
                PushDateTime = model.PushDateTime,
            };
        }

        /// <summary>
        /// Each dictionary entry becomes one item, and null input gives an empty list rather than
        /// null.
        /// </summary>
        private static List<StringKeyValueItemDto> AsSingleStingKeyValueItems(Dictionary<string, string> dict)
        {
            var result = new List<StringKeyValueItemDto>();
            if (dict == null) return result;
            foreach (var kv in dict)
            {
                result.Add(new StringKeyValueItemDto
                {
                    Key = kv.Key,
                    Value = kv.Value,
                });
            }
            return result;
        }
        
        /// <summary>
        /// Multi-valued entries are flattened into one item per value with the key repeated. For
        /// example, Accept mapped to ["a", "b"] yields two items both keyed Accept. A key with an
        /// empty array yields no items.
        /// </summary>
        private static List<StringKeyValueItemDto> AsMultipleStingKeyValueItems(Dictionary<string, string[]> dict)
        {
            var result = new List<StringKeyValueItemDto>();
            if (dict == null) return result;
            foreach (var kv in dict)
            {
                foreach (var v in kv.Value)
                {
                    result.Add(new StringKeyValueItemDto
                    {
                        Key = kv.Key,
                        Value = v,
                    });
                }
            }
            return result;
        }
    }
}
