// ReSharper disable UnusedMemberInSuper.Global

using System;

namespace Morph.Server.BusinessLogic.Services.RealtimeWebhooks;

/// <summary>
/// Base for four tenant-scoped messages. Its private TenantId setter is reachable only from the
/// nested subclasses, and all of them except TenantChanged set it in their constructors.
/// </summary>
public abstract class WebhookServiceMessage
{
    public string TenantId { get; private set; }

    public sealed class TriggerAll : WebhookServiceMessage
    {
        public TriggerAll(string tenantId)
        {
            // Unlike WebhookMessageAppeared, this class and TriggerAllInSpace accept a null
            // tenantId. In TriggerAllInSpace, only the space name is checked.
            this.TenantId = tenantId;
        }
    }

    public sealed class TriggerAllInSpace : WebhookServiceMessage
    {
        public TriggerAllInSpace(string tenantId, string spaceName)
        {
            this.SpaceName = spaceName ?? throw new ArgumentNullException(nameof(spaceName));
            this.TenantId = tenantId;
        }

        public string SpaceName { get; }
    }

    public sealed class WebhookMessageAppeared : WebhookServiceMessage
    {
        public WebhookMessageAppeared(string tenantId, string endpointId)
        {
            this.TenantId = tenantId ?? throw new ArgumentNullException(nameof(tenantId));
            this.EndpointId = endpointId ?? throw new ArgumentNullException(nameof(endpointId));
        }
        public string EndpointId { get; }
    }

    /// <summary>
    /// Carries no data and has no constructor that sets TenantId, so its TenantId is always null.
    /// </summary>
    public sealed class TenantChanged : WebhookServiceMessage { }
}
