using System;
using Morph.FSContracts;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Events
{
    // What the gateway web hook consumer takes from the gateway for the gateway push triggers; the
    // trigger host router hands each to the trigger coordinator of every space.

    /// <summary>A message the gateway received on a web hook of the tenant.</summary>
    [Serializable]
    public sealed class GatewayPushTriggerNotificationEvent : EventBaseWithInitiator
    {
        public GatewayPushTriggerNotificationEvent(InitiatorContext initiatorContext, string tenantId, string webhookId, WebHookMessageEnvelope message)
            : base(initiatorContext)
        {
            this.TenantId = tenantId;
            this.WebhookId = webhookId;
            this.Message = message;
        }

        public string TenantId { get; }

        public string WebhookId { get; }

        public WebHookMessageEnvelope Message { get; }
    }

    /// <summary>The messages of a web hook of the tenant could not be taken from the gateway.</summary>
    [Serializable]
    public sealed class GatewayPushTriggerNotificationFailureEvent : EventBaseWithInitiator
    {
        public GatewayPushTriggerNotificationFailureEvent(InitiatorContext initiatorContext, string tenantId, string webhookId, string errorMessage)
            : base(initiatorContext)
        {
            this.TenantId = tenantId;
            this.WebhookId = webhookId;
            this.ErrorMessage = errorMessage;
        }

        public string TenantId { get; }

        public string WebhookId { get; }

        public string ErrorMessage { get; }
    }
}
