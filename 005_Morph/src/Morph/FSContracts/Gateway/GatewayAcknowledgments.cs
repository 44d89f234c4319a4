using System;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    /// <summary>
    /// The gateway's verdict on one acknowledgement: a success (Ack or Nack taken), one of the
    /// refusals, an internal gateway error with its message, or a result the client does not
    /// know, with the gateway's code and message.
    /// </summary>
    [Serializable]
    public abstract class WebHookMessageAcknowledgmentResultType
    {
        public static class Tags
        {
            public const int InvalidWebhook = 0;
            public const int SuccessAck = 1;
            public const int SuccessNack = 2;
            public const int InvalidStatusRequested = 3;
            public const int MessageNotFound = 4;
            public const int InvalidPopDateIsNull = 5;
            public const int InternalGatewayError = 6;
            public const int UnknownGatewayMessageResult = 7;
        }

        private WebHookMessageAcknowledgmentResultType(int tag)
        {
            Tag = tag;
        }

        public int Tag { get; }

        public static WebHookMessageAcknowledgmentResultType InvalidWebhook { get; } = new Nullary(Tags.InvalidWebhook);

        public static WebHookMessageAcknowledgmentResultType SuccessAck { get; } = new Nullary(Tags.SuccessAck);

        public static WebHookMessageAcknowledgmentResultType SuccessNack { get; } = new Nullary(Tags.SuccessNack);

        public static WebHookMessageAcknowledgmentResultType InvalidStatusRequested { get; } = new Nullary(Tags.InvalidStatusRequested);

        public static WebHookMessageAcknowledgmentResultType MessageNotFound { get; } = new Nullary(Tags.MessageNotFound);

        public static WebHookMessageAcknowledgmentResultType InvalidPopDateIsNull { get; } = new Nullary(Tags.InvalidPopDateIsNull);

        public static WebHookMessageAcknowledgmentResultType NewInternalGatewayError(string message) => new InternalGatewayError(message);

        public static WebHookMessageAcknowledgmentResultType NewUnknownGatewayMessageResult(int code, FSharpOption<string> message) =>
            new UnknownGatewayMessageResult(code, message);

        public bool IsInvalidWebhook => Tag == Tags.InvalidWebhook;

        public bool IsSuccessAck => Tag == Tags.SuccessAck;

        public bool IsSuccessNack => Tag == Tags.SuccessNack;

        public bool IsInvalidStatusRequested => Tag == Tags.InvalidStatusRequested;

        public bool IsMessageNotFound => Tag == Tags.MessageNotFound;

        public bool IsInvalidPopDateIsNull => Tag == Tags.InvalidPopDateIsNull;

        public bool IsInternalGatewayError => Tag == Tags.InternalGatewayError;

        public bool IsUnknownGatewayMessageResult => Tag == Tags.UnknownGatewayMessageResult;

        public sealed class InternalGatewayError : WebHookMessageAcknowledgmentResultType
        {
            internal InternalGatewayError(string message) : base(Tags.InternalGatewayError)
            {
                this.message = message;
            }

            public string message { get; }
        }

        public sealed class UnknownGatewayMessageResult : WebHookMessageAcknowledgmentResultType
        {
            internal UnknownGatewayMessageResult(int code, FSharpOption<string> message) : base(Tags.UnknownGatewayMessageResult)
            {
                this.code = code;
                this.message = message;
            }

            public int code { get; }

            public FSharpOption<string> message { get; }
        }

        private sealed class Nullary : WebHookMessageAcknowledgmentResultType
        {
            internal Nullary(int tag) : base(tag)
            {
            }
        }
    }

    [Serializable]
    public sealed class WebHookMessageAcknowledgmentResultItem
    {
        public WebHookMessageAcknowledgmentResultItem(string messageId, WebHookMessageAcknowledgmentResultType acknowledgmentResult)
        {
            MessageId = messageId;
            AcknowledgmentResult = acknowledgmentResult;
        }

        public string MessageId { get; }

        public WebHookMessageAcknowledgmentResultType AcknowledgmentResult { get; }
    }

    /// <summary>The gateway's verdicts on an acknowledgement request, one per message.</summary>
    [Serializable]
    public sealed class AcknowledgeMessagesResult
    {
        public AcknowledgeMessagesResult(WebHookMessageAcknowledgmentResultItem[] values)
        {
            Values = values;
        }

        public WebHookMessageAcknowledgmentResultItem[] Values { get; }
    }
}
