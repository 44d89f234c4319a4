/*
 * Manages gateway push triggers for one server space by removing them locally and remotely,
 * restarting them under a lock, and unregistering the space's webhooks. SetServerSpace stores the
 * space that webhook unregistration and every callback event later read. A nested callback class,
 * bound to a controller and a trigger id, turns trigger instance notifications into events on the
 * controller's event bus, tagged with the space's normalized name and the job id derived from the
 * id.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Triggers;
using Morph.Server.FSLogic.Triggers.GatewayPush;

namespace Morph.Server.FSLogic.Triggers.GatewayPush
{
    public partial class GatewayPushController
    {
        public async Task SetServerSpace(IServerSpace space)
        {
            _serverSpace = space;
        }

        public async ValueTask RemoveTrigger(CompositeTriggerSourceId id)
        {
            // Local removal comes first; a null result means the id was unknown, and nothing is
            // sent to the cloud.
            var removed = tryRemoveTriggerWithRegistry(id);
            if (removed is null)
            {
                logDebug($"Trigger with ID {id} not found for removal");
                return;
            }

            var instance = removed.Value;
            logDebug($"Removed gateway push trigger locally: {id}");

            // A remote failure is only logged, so the trigger stays removed locally.
            // CancellationToken.None means callers cannot cancel the remote call.
            try
            {
                await gatewayPushTriggerManagementClient.RemoveAsync(instance.Configuration.gatewayReference, CancellationToken.None);
                logDebug($"Successfully removed gateway push trigger from cloud: {id}");
            }
            catch (Exception ex)
            {
                logDebug($"Failed to remove gateway push trigger from cloud: {ex}");
            }
        }

        public async Task RestartTriggerSourceIfExists(CancellationToken ct, CompositeTriggerSourceId id)
        {
            // The wait takes no token, so ct affects only the remote restart call and not the wait
            // for the lock.
            await _lock.WaitAsync();

            try
            {
                // An unknown id is ignored without logging.
                if (triggers.TryGetValue(id, out var instance))
                {
                    try
                    {
                        // The remote restart returns a new trigger, which
                        // UpdateInstanceConfiguration applies to the local instance.
                        var newTrigger = await gatewayPushTriggerManagementClient.RestartAsync(instance.Configuration.gatewayReference, ct);
                        var newModel = await UpdateInstanceConfiguration(instance, newTrigger);
                        logDebug($"Successfully restarted gateway push trigger: {id}");
                    }
                    catch (Exception ex)
                    {
                        logDebug($"Failed to restart gateway push trigger: {ex}");
                        // Unlike removal, a restart failure is rethrown to the caller after
                        // logging; the finally block still releases the lock.
                        throw;
                    }
                }
            }
            finally
            {
                _lock.Release();
            }
        }

        public async ValueTask UnregisterSpaceWebhooks()
        {
            globalWebhookRegistry.UnregisterWebhooksBySpace(_serverSpace);
        }
    }
}

namespace AuthorizationStateMachines
{
    internal static class GatewayPushStateMachines
    {
        [Serializable]
        internal sealed class GatewayPushCallback : IGatewayPushTriggerInstanceCallback
        {
            /// <summary>
            /// Every callback method dereferences Controller and its _serverSpace, so both must be
            /// set before the instance calls back.
            /// </summary>
            public GatewayPushController Controller;
            public CompositeTriggerSourceId Id;

            async ValueTask IGatewayPushTriggerInstanceCallback.RaiseBoundTask(TriggerDataModel model)
            {
                // The dzl payload is cast through object; a payload of another type throws
                // InvalidCastException.
                var configuration = (GatewayPushConfiguration)(object)model.dzl;
                var initiatorContext = Controller.createGatewayPushTriggerInitiator(configuration);
                Controller.eventBusPipe.EnqueueEvent(new TaskBoundTriggerRaisedEvent(initiatorContext, Controller._serverSpace.NameNormalized, Controller.getJobIdFromTriggerSourceId(Id), model));
            }

            async ValueTask IGatewayPushTriggerInstanceCallback.RaiseTaskBoundTriggerFailedEvent(TriggerSourceConfiguration configuration, TriggerDataModel model, string error)
            {
                // Failure and model-change events use a system-module initiator, not one built
                // from the trigger configuration.
                var initiatorContext = Controller.initiatorContextFactory.ForSystemModule<GatewayPushController>();
                Controller.eventBusPipe.EnqueueEvent(new TaskBoundTriggerFailedEvent(initiatorContext, Controller._serverSpace.NameNormalized, Controller.getJobIdFromTriggerSourceId(Id), model, configuration, error));
            }

            async ValueTask IGatewayPushTriggerInstanceCallback.NotifyModelChanged(TriggerDataModel model)
            {
                var initiatorContext = Controller.initiatorContextFactory.ForSystemModule<GatewayPushController>();
                Controller.eventBusPipe.EnqueueEvent(new TaskBoundTriggerModelChangedEvent(initiatorContext, Controller._serverSpace.NameNormalized, Controller.getJobIdFromTriggerSourceId(Id), model));
            }
        }
    }
}
