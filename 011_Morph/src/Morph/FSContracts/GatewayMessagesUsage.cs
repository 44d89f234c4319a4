using System;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    // What a task run used of the web hook gateway's messages: what it asked for and what it confirmed, as the
    // server's message stats keep them per run session and the gateway endpoint usage validator checks them.

    /// <summary>The messages a run asked the gateway endpoint for.</summary>
    [Serializable]
    public sealed class RequestedMessagesUsageData
    {
        public RequestedMessagesUsageData(string endpointId, int requestedMessagesCount, int receivedMessagesCount, bool quotaReached)
        {
            this.EndpointId = endpointId;
            this.RequestedMessagesCount = requestedMessagesCount;
            this.ReceivedMessagesCount = receivedMessagesCount;
            this.QuotaReached = quotaReached;
        }

        public string EndpointId { get; }

        public int RequestedMessagesCount { get; }

        public int ReceivedMessagesCount { get; }

        /// <summary>The gateway refused more messages: the tenant's message quota is used up.</summary>
        public bool QuotaReached { get; }
    }

    /// <summary>The messages a run confirmed (acknowledged) to the gateway endpoint.</summary>
    [Serializable]
    public sealed class ConfirmationMessagesUsageData
    {
        public ConfirmationMessagesUsageData(string endpointId, int totalMessagesCount, int ackMessagesCount)
        {
            this.EndpointId = endpointId;
            this.TotalMessagesCount = totalMessagesCount;
            this.ACKMessagesCount = ackMessagesCount;
        }

        public string EndpointId { get; }

        public int TotalMessagesCount { get; }

        public int ACKMessagesCount { get; }
    }

    /// <summary>The gateway message usage of one run session (None where nothing was recorded yet).</summary>
    [Serializable]
    public sealed class GatewayMessagesUsage
    {
        public GatewayMessagesUsage(Guid sessionId, FSharpOption<RequestedMessagesUsageData> messages, FSharpOption<ConfirmationMessagesUsageData> confirmation)
        {
            this.SessionId = sessionId;
            this.Messages = messages;
            this.Confirmation = confirmation;
        }

        public Guid SessionId { get; }

        public FSharpOption<RequestedMessagesUsageData> Messages { get; }

        public FSharpOption<ConfirmationMessagesUsageData> Confirmation { get; }
    }
}
