using System;

namespace Morph.Server.FSLogic.Events
{
    // What the trigger host router passes on to the trigger coordinators of the spaces, beside the bus events
    // it takes: a message of a hosted executor put on the same mailbox, a schedule coming due, a gateway web
    // hook configuration changing. The router reads only what is here.

    /// <summary>
    /// A message that is not a bus event, wrapped so it is handled on an event mailbox in order with the bus
    /// events.
    /// </summary>
    [Serializable]
    public sealed class InternalServiceMessage<TPayload> : SystemEventBase
    {
        public InternalServiceMessage(TPayload payload)
        {
            this.Payload = payload;
        }

        public TPayload Payload { get; }
    }

    /// <summary>A schedule of a task trigger came due in a space (the space named by its id).</summary>
    [Serializable]
    public sealed class ScheduledTaskTimeHasComeEvent : SystemEventBase
    {
        public ScheduledTaskTimeHasComeEvent(string spaceId)
        {
            this.SpaceId = spaceId;
        }

        public string SpaceId { get; }
    }

    /// <summary>
    /// The configuration of a gateway web hook changed (its new version), as the gateway push controllers
    /// take it: web hook id, version and tenant.
    /// </summary>
    [Serializable]
    public sealed class WebhookConfigurationChangedEvent : SystemEventBase
    {
        public WebhookConfigurationChangedEvent(string webhookId, int version, string tenantId)
        {
            this.WebhookId = webhookId;
            this.Version = version;
            this.TenantId = tenantId;
        }

        public string WebhookId { get; }

        public int Version { get; }

        public string TenantId { get; }
    }
}
