/*
 * Shared plumbing for the gateway push trigger controller. It resolves the per-configuration-type
 * handler from the registry, forwards each interface member to the class's own method of the same
 * name, and offers tenant, initiator and job-id helpers. It also adds and removes a trigger
 * instance across three places: the triggers map, the webhook-id map and the global webhook
 * registry. On add, the instance is registered globally only after both local entries succeed, and
 * a failed webhook mapping removes the trigger entry again.
 */
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.Triggers;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.FSLogic.Triggers.GatewayPush;

/// <summary>
/// Controller implementation for gateway push triggers.  Manages webhook configurations and registrations.
/// </summary>
[Serializable]
public partial class GatewayPushController : IGatewayPushController
{
    internal IWebHookGatewaySettingResolver webhookGatewaySettingResolver;
    internal ITasksLock tasksLock;
    internal ISpaceTasksService spaceTasks;
    /// <summary>
    /// Handler lookup is keyed by the configuration's runtime type, so Convert and
    /// BuildSyncedConfig both depend on a handler existing for each concrete configuration class.
    /// </summary>
    internal IGatewayPushTypeHandlerRegistry registry;
    internal IInitiatorContextFactory initiatorContextFactory;
    internal IGlobalWebhookRegistry globalWebhookRegistry;
    internal IGatewayPushTriggerManagementClient gatewayPushTriggerManagementClient;
    internal IGatewayPushTriggerInstanceFactory gatewayPushTriggerInstanceFactory;
    internal IEventBusPipe<GatewayPushController> eventBusPipe;
    /// <summary>
    /// Space whose name goes into trigger initiator contexts and which is passed along when
    /// webhooks are registered globally.
    /// </summary>
    internal IServerSpace _serverSpace;
    internal SemaphoreSlim _lock;
    internal bool _allowAutoStart;

    /// <inheritdoc />
    public GatewayPushTriggerData Convert(GatewayPushConfiguration config)
    {
        // config.GetType() gives the concrete subclass, not the declared GatewayPushConfiguration,
        // so a derived configuration reaches its own handler.
        return registry.FindByConfigType(config.GetType()).ConvertConfig(config);
    }

    /// <inheritdoc />
    public GatewayPushConfiguration BuildSyncedConfig(
        GatewayPushTrigger gatewayPushTrigger,
        GatewayPushConfiguration config,
        FSharpOption<GatewayReference> overrideGatewayReference
    )
    {
        // An F# None option is represented as null, so a missing override falls back to the
        // reference stored in the configuration.
        var gatewayReference = overrideGatewayReference != null
            ? overrideGatewayReference.Value
            : config.gatewayReference;

        // This is an ordinal, case-sensitive comparison. A synced config is only built when the
        // trigger's fqr names the same webhook that the chosen reference points at; otherwise the
        // method throws before any handler runs.
        if (!string.Equals(gatewayPushTrigger.fqr, gatewayReference.webhookId))
        {
            throw new ArgumentException("WebhookId mismatch between trigger and configuration");
        }

        return registry.FindByConfigType(config.GetType()).BuildSyncedConfig(gatewayPushTrigger, config, gatewayReference);
    }

    Task<TriggerDataModel> IGatewayPushController.Create(GatewayPushConfiguration gatewayPushConfiguration, CancellationToken ct)
    {
        return Create(gatewayPushConfiguration, ct);
    }

    ValueTask<TriggerDataModel[]> ITriggerSourceController.GetAll() => GetAll();

    ValueTask<TriggerDataModel[]> ITriggerSourceController.GetMany(IEnumerable<CompositeTriggerSourceId> ids) => GetMany(ids);

    Task IGatewayPushController.InitializeAsync(IServerSpace space) => InitializeAsync(space);

    ValueTask ITriggerSourceController.Remove(CompositeTriggerSourceId id) => Remove(id);

    /// <summary>
    /// The interface's Restart takes no token, so this restart cannot be cancelled through
    /// ITriggerSourceController.
    /// </summary>
    Task ITriggerSourceController.Restart(CompositeTriggerSourceId id) => Restart(id, CancellationToken.None);

    Task<TriggerDataModel> IGatewayPushController.Update(
        GatewayPushConfiguration gatewayPushConfiguration,
        CancellationToken ct
    )
    {
        return Update(gatewayPushConfiguration, ct);
    }

    Task<TriggerDataModel> IGatewayPushController.DeAuthorize(CompositeTriggerSourceId id, CancellationToken ct)
    {
        return DeAuthorize(id, ct);
    }

    Task<FSharpOption<TriggerDataModel>> ITriggerSourceController.TryGetSingle(
        CompositeTriggerSourceId id,
        TriggerCaching triggerCaching
    ) => TryGetSingle(id, triggerCaching);

    Task IGatewayPushController.MassConfigureAsync(
        IEnumerable<GatewayPushConfiguration> config,
        CancellationToken ct
    ) => MassConfigureAsync(config, ct);

    Task IGatewayPushController.HandleWebhookConfigurationChanged(string webhookId, int version, string tenantId) => HandleWebhookConfigurationChanged(webhookId, version, tenantId);

    Task IGatewayPushController.HandleGatewayPushNotification(
        string webhookId,
        string tenantId,
        WebHookMessageEnvelope envelope
    ) => HandleGatewayPushNotification(webhookId, tenantId, envelope);

    Task IGatewayPushController.HandleGatewayPushNotificationFailure(
        string webhookId,
        string tenantId,
        string errorMessage
    ) => HandleGatewayPushNotificationFailure(webhookId, tenantId, errorMessage);

    ValueTask IGatewayPushController.HandleGatewayEndpointDeleted(string endpointId) =>
        HandleGatewayEndpointDeleted(endpointId);

    Task IGatewayPushController.ResyncAllAsync(CancellationToken ct) => ResyncAllAsync(ct);

    Task IGatewayPushController.HandleTenantConfigurationChanged(CancellationToken ct) => HandleTenantConfigurationChanged(ct);

    /// <summary>
    /// Debug messages go to the event bus pipe, not to a logger.
    /// </summary>
    internal void logDebug(string message)
    {
        eventBusPipe.LogDebug(message);
    }

    internal FSharpOption<string> getCurrentTenantId()
    {
        // The result is an F# option, so a tenant that is not configured comes back as null/None,
        // not as an empty string.
        return webhookGatewaySettingResolver.WebHookGatewaySettings.GetConfiguredTenantId();
    }
    
    internal bool tenantIdEquals(string a, string b)
    {
        // Tenant ids match regardless of case, so "Tenant-A" and "tenant-a" count as the same
        // tenant.
        return string.Equals(a, b, StringComparison.InvariantCultureIgnoreCase);
    }
    internal InitiatorContext createGatewayPushTriggerInitiator(GatewayPushConfiguration triggerConfiguration)
        => initiatorContextFactory.ForSystem(InitiatorSystemSubtype.NewTaskTrigger(_serverSpace.Name, triggerConfiguration.id));
    
    internal Guid getJobIdFromTriggerSourceId(CompositeTriggerSourceId id)
    {
        // Only job-owned trigger sources carry a job id; any other owner kind throws rather than
        // returning a default Guid.
        if (id._triggerOwner is TriggerOwner.Job job)
        {
            return job._jobId;
        }
        throw new Exception($"Invalid trigger source id {id}. Expected JobId.");
    }
    
    /// <summary>
    /// The method returns true only when the trigger entry and the webhook mapping are both new. A
    /// duplicate trigger source id returns false with nothing changed. A webhook id that is already
    /// mapped to another source returns false after the trigger entry is removed again, so the
    /// trigger map never holds an instance that the webhook map cannot reach.
    /// </summary>
    internal bool tryAddTriggerWithRegistry(CompositeTriggerSourceId triggerSourceId, IGatewayPushTriggerInstance instance)
    {
        
        var webhookId = instance.Configuration.gatewayReference.webhookId;
        
        // Atomically check and register the trigger source
        if (triggers.TryAdd(triggerSourceId, instance))
        {
            // Map the webhookId to the trigger source
            if (webhookRegistry.TryAdd(webhookId, triggerSourceId))
            {
                // Register with the global webhook registry so it can receive notifications
                globalWebhookRegistry.RegisterWebhook(instance.Configuration, _serverSpace);
                
                return true;
            }
            else
            {
                // Rollback the triggers dictionary entry since the registry registration failed
                _ = triggers.TryRemove(triggerSourceId, out _);
                logDebug($"Failed to add webhook registry entry for {webhookId}, rolled back trigger {triggerSourceId}");
                return false;
            }
        }
        else
        {
            // Trigger source already exists
            return false;
        }
    }
    
    /// <summary>
    /// The method returns Some with the removed instance, or null (None) when the id was not
    /// registered. The webhook id is taken from the removed instance's configuration, and that
    /// webhook's local and global entries are then dropped.
    /// </summary>
    internal FSharpOption<IGatewayPushTriggerInstance> tryRemoveTriggerWithRegistry(
        CompositeTriggerSourceId triggerSourceId)
    {
        
        if (triggers.TryRemove(triggerSourceId, out var removedInstance))
        {
            var webhookId = removedInstance.Configuration.gatewayReference.webhookId;
            
            // Remove from the webhook registry
            _ = webhookRegistry.TryRemove(webhookId, out _);
            
            // Unregister from global webhook registry
            _ = globalWebhookRegistry.UnregisterWebhook(webhookId);
            
            return FSharpOption<IGatewayPushTriggerInstance>.Some(removedInstance);
        }
        
        return null;
    }
}
