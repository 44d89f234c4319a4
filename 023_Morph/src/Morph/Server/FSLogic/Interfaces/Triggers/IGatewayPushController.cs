/*
 * Controls gateway push triggers for a server space. It creates, updates, deauthorizes and
 * bulk-configures triggers from push configurations. It reacts to webhook configuration changes,
 * push notifications and their failures, endpoint deletions and tenant changes, and can resync
 * everything.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.WebTasks;
using Ply;

namespace Morph.Server.FSLogic.Interfaces.Triggers;

[Interface]
[CompilationMapping(SourceConstructFlags.ObjectType)]
public interface IGatewayPushController : ITriggerSourceController
{
    Task InitializeAsync(IServerSpace space);
    Task<TriggerDataModel> Create(GatewayPushConfiguration gatewayPushConfiguration, CancellationToken ct);
    Task<TriggerDataModel> Update(GatewayPushConfiguration gatewayPushConfiguration, CancellationToken ct);
    Task<TriggerDataModel> DeAuthorize(CompositeTriggerSourceId id, CancellationToken ct);
    ValueTask ShutdownAsync();
    Task MassConfigureAsync(IEnumerable<GatewayPushConfiguration> config, CancellationToken ct);

    /// <summary>
    /// The webhook handlers are keyed by webhook id and tenant id; a configuration change also
    /// carries a version number.
    /// </summary>
    Task HandleWebhookConfigurationChanged(string webhookId, int version, string tenantId);

    Task HandleGatewayPushNotification(string webhookId, string tenantId, Morph.FSContracts.WebHookMessageEnvelope envelope);

    Task HandleGatewayPushNotificationFailure(string webhookId, string tenantId, string errorMessage);

    /// <summary>
    /// Endpoint deletion takes only the webhook id, with no tenant.
    /// </summary>
    ValueTask HandleGatewayEndpointDeleted(string webhookId);

    Task ResyncAllAsync(CancellationToken ct);

    Task HandleTenantConfigurationChanged(CancellationToken ct);
}
