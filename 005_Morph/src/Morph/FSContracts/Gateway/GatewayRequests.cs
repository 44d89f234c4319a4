// The gateway (webhook endpoint) records and unions of Morph.FSContracts, written here in the
// shape their C# callers use, as no F# source of them is in the tree.
using System;
using System.Linq;

namespace Morph.FSContracts
{
    /// <summary>The webhook endpoint a gateway call is made for: its id and secret key.</summary>
    [Serializable]
    public sealed class GatewayEndpointLink : IEquatable<GatewayEndpointLink>
    {
        public GatewayEndpointLink(string webHookEndpointId, string webHookSecretKey)
        {
            WebHookEndpointId = webHookEndpointId;
            WebHookSecretKey = webHookSecretKey;
        }

        public string WebHookEndpointId { get; }

        public string WebHookSecretKey { get; }

        public bool Equals(GatewayEndpointLink other) =>
            other is not null && WebHookEndpointId == other.WebHookEndpointId && WebHookSecretKey == other.WebHookSecretKey;

        public override bool Equals(object obj) => Equals(obj as GatewayEndpointLink);

        public override int GetHashCode() => HashCode.Combine(WebHookEndpointId, WebHookSecretKey);
    }

    /// <summary>
    /// Asks the gateway for up to Limit messages; with PeekOnly they stay queued. SessionId ties
    /// the read to a later acknowledgement (null for none).
    /// </summary>
    [Serializable]
    public sealed class WebHookGetMessagesRequest : IEquatable<WebHookGetMessagesRequest>
    {
        public WebHookGetMessagesRequest(int limit, bool peekOnly, string sessionId)
        {
            Limit = limit;
            PeekOnly = peekOnly;
            SessionId = sessionId;
        }

        public int Limit { get; }

        public bool PeekOnly { get; }

        public string SessionId { get; }

        public bool Equals(WebHookGetMessagesRequest other) =>
            other is not null && Limit == other.Limit && PeekOnly == other.PeekOnly && SessionId == other.SessionId;

        public override bool Equals(object obj) => Equals(obj as WebHookGetMessagesRequest);

        public override int GetHashCode() => HashCode.Combine(Limit, PeekOnly, SessionId);
    }

    [Serializable]
    public sealed class WebHookMessageAcknowledgment : IEquatable<WebHookMessageAcknowledgment>
    {
        public WebHookMessageAcknowledgment(string messageId, AcknowledgmentSignal signal)
        {
            MessageId = messageId;
            AcknowledgmentSignal = signal;
        }

        public string MessageId { get; }

        public AcknowledgmentSignal AcknowledgmentSignal { get; }

        public bool Equals(WebHookMessageAcknowledgment other) =>
            other is not null && MessageId == other.MessageId && AcknowledgmentSignal == other.AcknowledgmentSignal;

        public override bool Equals(object obj) => Equals(obj as WebHookMessageAcknowledgment);

        public override int GetHashCode() => HashCode.Combine(MessageId, AcknowledgmentSignal);
    }

    [Serializable]
    public sealed class WebHookAcknowledgeMessagesRequest : IEquatable<WebHookAcknowledgeMessagesRequest>
    {
        public WebHookAcknowledgeMessagesRequest(WebHookMessageAcknowledgment[] acknowledgments, string sessionId)
        {
            Acknowledgments = acknowledgments;
            SessionId = sessionId;
        }

        public WebHookMessageAcknowledgment[] Acknowledgments { get; }

        public string SessionId { get; }

        public bool Equals(WebHookAcknowledgeMessagesRequest other) =>
            other is not null && SessionId == other.SessionId
            && (Acknowledgments ?? Array.Empty<WebHookMessageAcknowledgment>()).SequenceEqual(other.Acknowledgments ?? Array.Empty<WebHookMessageAcknowledgment>());

        public override bool Equals(object obj) => Equals(obj as WebHookAcknowledgeMessagesRequest);

        public override int GetHashCode() => HashCode.Combine(SessionId, Acknowledgments?.Length ?? 0);
    }
}
