/*
 * Holds the state-changing helpers of a gateway push trigger, which keeps its TriggerDataModel as
 * an immutable record and swaps in rebuilt copies. The helpers read the current
 * GatewayPushOperationalState through getOperationalState, copy the parts they do not change, and
 * hand the new model to setModelAndNotify or store it and call the callback themselves. The Mark*
 * sync helpers all go through updateSyncState, which suppresses notifications when the status is
 * unchanged. updateMetricsAndNotifyIfErrorChanged derives lastErrorMessage from the operational
 * state and raises a trigger-failed event when an error appears or its text changes.
 */
namespace Morph.Server.FSLogic.Triggers.GatewayPush;

using System;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.Triggers;
using Metrics = Morph.Server.FSLogic.Models.Triggers.TriggerMetrics;

public partial class GatewayPushTriggerInstance
{
    public async ValueTask<TriggerDataModel> UpdateTriggerConfig(GatewayPushConfiguration newConfig)
    {
        // The new model is stored even when the configuration is equal, and only the notification
        // depends on the comparison below.
        var currentModel = this._triggerDataModel;
        this._triggerDataModel = new TriggerDataModel(
            currentModel.metrics,
            newConfig,
            currentModel.operationalState);

        // F# generic equality compares the configurations structurally, so a freshly built but
        // identical configuration does not cause a notification.
        if (!LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<TriggerSourceConfiguration>(currentModel.configuration, newConfig))
        {
            await this.callback.NotifyModelChanged(this._triggerDataModel);
        }
        return this._triggerDataModel;
    }

    // Operational State helpers

    private async ValueTask<TriggerDataModel> upgradeToOperationalGatewayAndNotify(int version, GatewayPushConfiguration newConfig, GatewayPushAuthorizationState authState) {
        // Records the version as the current local version and marks the sync status as
        // Synced(version) stamped now. It replaces the configuration and authorization state, but
        // keeps the previous processing state.
        var opState = this.getOperationalState();
        this._currentVersion = FSharpOption<int>.Some(version);
        
        var syncState = new GatewayPushSyncState(
            GatewayPushSyncStatus.NewSynced(version),
            DateTime.UtcNow);
            
        var updatedModel = new TriggerDataModel(
            this._triggerDataModel.metrics,
            newConfig,
            TriggerOperationalState.NewGatewayPushOperational(
                new GatewayPushOperationalState(
                    syncState,
                    authState,
                    opState.processingState)));
                    
        await this.setModelAndNotify(updatedModel);
        return this._triggerDataModel;
    }

    /// <summary>
    /// Only the status is compared, not recordedAt. Repeating a status therefore keeps the original
    /// timestamp: reporting GatewayUnreachable twice returns false the second time and leaves the
    /// first time in place. The result is true only when the model was replaced.
    /// </summary>
    private async ValueTask<bool> updateSyncState(GatewayPushSyncState newSyncState) {
        var opState = this.getOperationalState();
        
        // Update only if changed
        if (!opState.syncState.status.Equals(newSyncState.status)) {
            var updatedOpState = new GatewayPushOperationalState(
                newSyncState,
                opState.authorizationState,
                opState.processingState);
                
            var updatedModel = new TriggerDataModel(
                this._triggerDataModel.metrics,
                this._triggerDataModel.configuration,
                TriggerOperationalState.NewGatewayPushOperational(updatedOpState));
                
            await this.setModelAndNotify(updatedModel);
            return true;
        }
        return false; // No change
    }

    private async ValueTask<bool> MarkAsNotFound() {
        var newSyncState = new GatewayPushSyncState(
            GatewayPushSyncStatus.NotFoundOnGateway,
            DateTime.UtcNow);
            
        return await this.updateSyncState(newSyncState);
    }

    private async ValueTask<bool> MarkAsGatewayUnreachable() {
        var newSyncState = new GatewayPushSyncState(
            GatewayPushSyncStatus.GatewayUnreachable,
            DateTime.UtcNow);
            
        return await this.updateSyncState(newSyncState);
    }
    
    private async ValueTask<bool> MarkAsOutOfSync(int latestVersion) {
        var currentVersion = this._currentVersion;
        // An out-of-sync status needs a local version to report. Without one, the trigger is
        // recorded as not found instead. For example, local 3 and latest 5 give OutOfSync(3, 5),
        // which is shown as "local: 3, gateway: 5".
        if (currentVersion == null) {
            return await this.MarkAsNotFound();
        }
        
        var newSyncState = new GatewayPushSyncState(
            GatewayPushSyncStatus.NewOutOfSync(currentVersion.Value, latestVersion),
            DateTime.UtcNow);
            
        return await this.updateSyncState(newSyncState);
    }

    private async ValueTask<bool> MarkAsTenantNotConfigured()
    {
        var newSyncState = new GatewayPushSyncState(
            GatewayPushSyncStatus.TenantNotConfigured,
            DateTime.UtcNow);

        return await this.updateSyncState(newSyncState);
    }

    private async ValueTask<bool> MarkAsTenantMismatch(string triggerTenantId)
    {
        var newSyncState = new GatewayPushSyncState(
            GatewayPushSyncStatus.NewTenantMismatch(triggerTenantId),
            DateTime.UtcNow);

        return await this.updateSyncState(newSyncState);
    }

    private async ValueTask MarkProcessingFailure(string errorMessage) {
        var opState = this.getOperationalState();

        // Update only if the failure is new or its message changed
        if (opState.processingState is GatewayPushProcessingState.LastMessageFailed failed &&
            string.Equals(failed._errorMessage, errorMessage)) {
            return;
        }

        var failedAt = DateTime.UtcNow;
        var newOpState = new GatewayPushOperationalState(
            opState.syncState,
            opState.authorizationState,
            GatewayPushProcessingState.NewLastMessageFailed(errorMessage, failedAt));

        // The failure time also becomes the metrics' second field, lastExecutionUtc. The other
        // metric fields are carried over unchanged.
        var metrics = this._triggerDataModel.metrics;
        var updatedModel = new TriggerDataModel(
            new Metrics(
                metrics.lastTriggeredUtc,
                FSharpOption<DateTime>.Some(failedAt),
                metrics.lastErrorMessage,
                metrics.nextExecutionUtcStr,
                metrics.hasState),
            this._triggerDataModel.configuration,
            TriggerOperationalState.NewGatewayPushOperational(newOpState));

        await this.setModelAndNotify(updatedModel);
    }

    private async ValueTask ClearProcessingFailure() {
        var opState = this.getOperationalState();
        
        // Only the LastMessageFailed state moves back to Ready. Any other processing state is left
        // alone and nothing is notified.
        if (opState.processingState is GatewayPushProcessingState.LastMessageFailed) {
            var newOpState = new GatewayPushOperationalState(
                opState.syncState,
                opState.authorizationState,
                GatewayPushProcessingState.Ready);
                
            var updatedModel = new TriggerDataModel(
                this._triggerDataModel.metrics,
                this._triggerDataModel.configuration,
                TriggerOperationalState.NewGatewayPushOperational(newOpState));
                
            await this.setModelAndNotify(updatedModel);
        }
    }

    private async ValueTask ResetMetricsAndNotify() {
        var now = DateTime.UtcNow;
        var model = this._triggerDataModel;
        var metrics = model.metrics;
        // The model must be stored before ClearProcessingFailure runs, because that method
        // rebuilds from this._triggerDataModel.metrics and would otherwise drop the new
        // timestamps. Both lastTriggeredUtc and lastExecutionUtc are set to the same now.
        this._triggerDataModel = new TriggerDataModel(
            new Metrics(
                FSharpOption<DateTime>.Some(now),
                FSharpOption<DateTime>.Some(now),
                metrics.lastErrorMessage,
                metrics.nextExecutionUtcStr,
                metrics.hasState),
            model.configuration,
            model.operationalState);

        await this.ClearProcessingFailure();
        // ClearProcessingFailure may already have notified once, and this call notifies again
        // before the bound task is raised with the final model.
        await this.callback.NotifyModelChanged(this._triggerDataModel);
        await this.callback.RaiseBoundTask(this._triggerDataModel);
    }

    private async ValueTask updateMetricsAndNotifyIfErrorChanged(TriggerDataModel model) {
        var currentModel = this._triggerDataModel;
        var oldErrorMessage = currentModel.metrics.lastErrorMessage;
        
        // Evaluate current state to determine error message
        FSharpOption<string> errorMessageOpt = null;
        // A model whose operational state is not GatewayPushOperational ends up with no error
        // message. Otherwise only the message text (Item1) of the evaluated tuple is kept, and its
        // timestamp is discarded.
        if (model.operationalState is TriggerOperationalState.GatewayPushOperational op) {
            var evaluated = this.evaluateErrorMessage(op.item);
            if (evaluated != null) {
                errorMessageOpt = FSharpOption<string>.Some(evaluated.Value.Item1);
            }
        }
            
        var updatedMetrics = new Metrics(
            model.metrics.lastTriggeredUtc,
            model.metrics.lastExecutionUtc,
            errorMessageOpt,
            model.metrics.nextExecutionUtcStr,
            model.metrics.hasState);
            
        var updatedModel = new TriggerDataModel(
            updatedMetrics,
            model.configuration,
            model.operationalState);
            
        // Update model if something changed
        if (!currentModel.Equals(updatedModel, LanguagePrimitives.GenericEqualityComparer)) {
            this._triggerDataModel = updatedModel;
            await this.callback.NotifyModelChanged(this._triggerDataModel);
            
            // Raise appropriate event if error changed
            if (oldErrorMessage != null) {
                if (errorMessageOpt != null) {
                    var oldMsg = oldErrorMessage.Value;
                    var newMsg = errorMessageOpt.Value;
                    if (!string.Equals(oldMsg, newMsg)) {
                        await this.callback.RaiseTaskBoundTriggerFailedEvent(
                            updatedModel.configuration, 
                            updatedModel, 
                            newMsg);
                    }
                }
                // else: was error, now OK - no event needed
            } else if (errorMessageOpt != null) {
                var errorMsg = errorMessageOpt.Value;
                await this.callback.RaiseTaskBoundTriggerFailedEvent(
                    updatedModel.configuration, 
                    updatedModel, 
                    errorMsg);
            }
        } else {
            // The field is still reassigned when the models are equal, which keeps the most
            // recently built instance without notifying.
            this._triggerDataModel = updatedModel;
        }
    }
}
