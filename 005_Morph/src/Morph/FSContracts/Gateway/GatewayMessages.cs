using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    /// <summary>
    /// One HTTP call the gateway received for a webhook: the body (base64) when there was one,
    /// the path, method, query and path parameters, headers, and when it was pushed.
    /// </summary>
    [Serializable]
    public sealed class WebHookMessageContent
    {
        public WebHookMessageContent(FSharpOption<string> bodyBase64, string path, string httpMethod,
            Dictionary<string, string[]> queryStringParameters, Dictionary<string, string> pathParameters,
            Dictionary<string, string[]> headers, FSharpOption<bool> isBase64Encoded, FSharpOption<DateTime> pushDateTime)
        {
            BodyBase64 = bodyBase64;
            Path = path;
            HttpMethod = httpMethod;
            QueryStringParameters = queryStringParameters;
            PathParameters = pathParameters;
            Headers = headers;
            IsBase64Encoded = isBase64Encoded;
            PushDateTime = pushDateTime;
        }

        public FSharpOption<string> BodyBase64 { get; }

        public string Path { get; }

        public string HttpMethod { get; }

        public Dictionary<string, string[]> QueryStringParameters { get; }

        public Dictionary<string, string> PathParameters { get; }

        public Dictionary<string, string[]> Headers { get; }

        public FSharpOption<bool> IsBase64Encoded { get; }

        public FSharpOption<DateTime> PushDateTime { get; }
    }

    /// <summary>
    /// A queued message with its delivery times; its content is an Error when the gateway could
    /// not give it.
    /// </summary>
    [Serializable]
    public sealed class WebHookMessageEnvelope
    {
        public WebHookMessageEnvelope(string id, string clientId, string webHookId, string pubicKeyHash, DateTime pushDateTime,
            FSharpOption<DateTime> popDateTime, FSharpOption<DateTime> handledDateTime,
            FSharpResult<WebHookMessageContent, Exception> webHookMessageContent)
        {
            Id = id;
            ClientId = clientId;
            WebHookId = webHookId;
            PubicKeyHash = pubicKeyHash;
            PushDateTime = pushDateTime;
            PopDateTime = popDateTime;
            HandledDateTime = handledDateTime;
            WebHookMessageContent = webHookMessageContent;
        }

        public string Id { get; }

        public string ClientId { get; }

        public string WebHookId { get; }

        public string PubicKeyHash { get; }

        public DateTime PushDateTime { get; }

        public FSharpOption<DateTime> PopDateTime { get; }

        public FSharpOption<DateTime> HandledDateTime { get; }

        public FSharpResult<WebHookMessageContent, Exception> WebHookMessageContent { get; }
    }

    /// <summary>
    /// The gateway's answer to a read: OK or PartialResultQuotaExceeded with the messages, or
    /// QuotaExceeded / TooManyRequests without any.
    /// </summary>
    [Serializable]
    public abstract class WebHookGetMessagesResponse
    {
        public static class Tags
        {
            public const int OK = 0;
            public const int PartialResultQuotaExceeded = 1;
            public const int QuotaExceeded = 2;
            public const int TooManyRequests = 3;
        }

        private WebHookGetMessagesResponse(int tag)
        {
            Tag = tag;
        }

        public int Tag { get; }

        public static WebHookGetMessagesResponse QuotaExceeded { get; } = new Nullary(Tags.QuotaExceeded);

        public static WebHookGetMessagesResponse TooManyRequests { get; } = new Nullary(Tags.TooManyRequests);

        public static WebHookGetMessagesResponse NewOK(WebHookMessageEnvelope[] values) => new OK(values);

        public static WebHookGetMessagesResponse NewPartialResultQuotaExceeded(WebHookMessageEnvelope[] values) => new PartialResultQuotaExceeded(values);

        public bool IsOK => Tag == Tags.OK;

        public bool IsPartialResultQuotaExceeded => Tag == Tags.PartialResultQuotaExceeded;

        public bool IsQuotaExceeded => Tag == Tags.QuotaExceeded;

        public bool IsTooManyRequests => Tag == Tags.TooManyRequests;

        public sealed class OK : WebHookGetMessagesResponse
        {
            internal OK(WebHookMessageEnvelope[] values) : base(Tags.OK)
            {
                this.values = values;
            }

            public WebHookMessageEnvelope[] values { get; }
        }

        public sealed class PartialResultQuotaExceeded : WebHookGetMessagesResponse
        {
            internal PartialResultQuotaExceeded(WebHookMessageEnvelope[] values) : base(Tags.PartialResultQuotaExceeded)
            {
                this.values = values;
            }

            public WebHookMessageEnvelope[] values { get; }
        }

        private sealed class Nullary : WebHookGetMessagesResponse
        {
            internal Nullary(int tag) : base(tag)
            {
            }
        }
    }
}
