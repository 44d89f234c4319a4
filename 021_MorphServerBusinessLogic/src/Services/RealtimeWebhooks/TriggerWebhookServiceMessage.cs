/*
 * Defines the two messages the trigger-webhook processor handles: one naming a tenant and a single
 * webhook, and one naming only a tenant so that all its webhooks with pending messages are swept.
 * Both constructors reject null ids. TenantId's private setter is reachable only from the nested
 * subclasses.
 */
using System;

namespace Morph.Server.BusinessLogic.Services.RealtimeWebhooks;

public abstract class TriggerWebhookServiceMessage
{
    public string TenantId { get; private set; }

    public sealed class TriggerWebhookMessageAppeared : TriggerWebhookServiceMessage
    {
        public TriggerWebhookMessageAppeared(string tenantId, string webhookId)
        {
            this.TenantId = tenantId ?? throw new ArgumentNullException(nameof(tenantId));
            this.WebhookId = webhookId ?? throw new ArgumentNullException(nameof(webhookId));
        }

        public string WebhookId { get; }
    }

    public sealed class TriggerAllWithPendingMessages : TriggerWebhookServiceMessage
    {
        public TriggerAllWithPendingMessages(string tenantId)
        {
            this.TenantId = tenantId ?? throw new ArgumentNullException(nameof(tenantId));
        }
    }
}
