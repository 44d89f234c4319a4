using System;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Events
{
    // The web hook gateway as the server's event bus carries it: messages waiting on an endpoint, the link to
    // the gateway coming back, its settings changing, and the endpoint changes a user makes. The web hook hub
    // and the trigger host router read the tenant and endpoint ids; the user actions journal records the endpoint changes.

    /// <summary>A change a user made to an endpoint of the gateway.</summary>
    [Serializable]
    public abstract class GatewayEndpointEventBase : EventBaseWithContext
    {
        private readonly string sourceEndpointId;

        // A user action of the journal (category "events", named by its class, as the session events are).
        protected GatewayEndpointEventBase(InitiatorContext initiatorContext, string endpointId)
            : base(null, "events", initiatorContext)
        {
            this.eventName = this.GetType().Name;
            this.sourceEndpointId = endpointId;
        }

        /// <summary>The endpoint the journal records the change of.</summary>
        public override EventSourceType EventSource => EventSourceType.NewGatewayEndpoint(this.sourceEndpointId);
    }

    /// <summary>An endpoint was created on the gateway.</summary>
    [Serializable]
    public sealed class GatewayEndpointCreatedEvent : GatewayEndpointEventBase
    {
        public GatewayEndpointCreatedEvent(InitiatorContext initiatorContext, string endpointId)
            : base(initiatorContext, endpointId)
        {
            this.EndpointId = endpointId;
        }

        public string EndpointId { get; }
    }

    /// <summary>An endpoint was renamed or its authentication or secret changed.</summary>
    [Serializable]
    public sealed class GatewayEndpointUpdatedEvent : GatewayEndpointEventBase
    {
        public GatewayEndpointUpdatedEvent(InitiatorContext initiatorContext, string endpointId)
            : base(initiatorContext, endpointId)
        {
            this.EndpointId = endpointId;
        }

        public string EndpointId { get; }
    }

    /// <summary>An endpoint was deleted; the triggers bound to it lose their source.</summary>
    [Serializable]
    public sealed class GatewayEndpointDeletedEvent : GatewayEndpointEventBase
    {
        public GatewayEndpointDeletedEvent(InitiatorContext initiatorContext, string endpointId)
            : base(initiatorContext, endpointId)
        {
            this.EndpointId = endpointId;
        }

        public string EndpointId { get; }
    }

    /// <summary>The message queue of an endpoint was cleared.</summary>
    [Serializable]
    public sealed class GatewayEndpointQueueClearedEvent : GatewayEndpointEventBase
    {
        public GatewayEndpointQueueClearedEvent(InitiatorContext initiatorContext, string endpointId)
            : base(initiatorContext, endpointId)
        {
            this.EndpointId = endpointId;
        }

        public string EndpointId { get; }
    }

    /// <summary>Messages wait on an endpoint of the tenant (for the task bound to it).</summary>
    [Serializable]
    public sealed class WebhookReceivedEvent : SystemEventBase
    {
        public WebhookReceivedEvent(string tenantId, string endpointId)
        {
            this.TenantId = tenantId;
            this.EndpointId = endpointId;
        }

        public string TenantId { get; }

        public string EndpointId { get; }
    }

    /// <summary>Messages wait on an endpoint of the tenant that a trigger listens on.</summary>
    [Serializable]
    public sealed class TriggerWebhookReceivedEvent : SystemEventBase
    {
        public TriggerWebhookReceivedEvent(string tenantId, string endpointId)
        {
            this.TenantId = tenantId;
            this.EndpointId = endpointId;
        }

        public string TenantId { get; }

        public string EndpointId { get; }
    }

    /// <summary>The link to the gateway was lost and made again; what came meanwhile is still waiting.</summary>
    [Serializable]
    public sealed class GatewayHardReconnectOccuredEvent : SystemEventBase
    {
        public GatewayHardReconnectOccuredEvent(string tenantId)
        {
            this.TenantId = tenantId;
        }

        public string TenantId { get; }
    }

    /// <summary>The signal connection to the gateway is up.</summary>
    [Serializable]
    public sealed class GatewaySignalRConnectedEvent : SystemEventBase
    {
        public GatewaySignalRConnectedEvent(string tenantId)
        {
            this.TenantId = tenantId;
        }

        public string TenantId { get; }
    }

    /// <summary>The gateway connection settings changed (set, changed or removed).</summary>
    [Serializable]
    public sealed class GatewayConfigurationChanged : SystemEventBase
    {
        public GatewayConfigurationChanged()
        {
        }
    }
}
