using System.Threading.Tasks;
using Microsoft.FSharp.Core;


namespace Morph.Server.FSLogic.Models.Triggers;

/// <summary>
/// Represents a webhook gateway-backed trigger instance.
/// </summary>
public interface IGatewayPushTriggerInstance
{
    /// <summary>
    /// Gets trigger executor data model that contains static trigger configuration.
    /// </summary>
    TriggerDataModel TriggerDataModel { get; }

    /// <summary>
    /// Gets a push trigger configuration.
    /// </summary>
    GatewayPushConfiguration Configuration { get; }

    /// <summary>
    /// Gets trigger sync state in Webhook Gateway.
    /// </summary>
    GatewayPushSyncState SyncState { get; }

    /// <summary>
    /// Gets current push trigger authorization state.
    /// <remarks>
    /// The object is immutable. Methods that change the authorization state replace the object with a new one.
    /// </remarks>
    /// </summary>
    GatewayPushAuthorizationState AuthorizationState { get; }

    /// <summary>
    /// Gets current trigger version in Webhook Gateway if it is known.
    /// </summary>
    FSharpOption<int> CurrentVersion { get; }


    /// <summary>
    /// Updates configuration according to changes by user.
    /// Forces the trigger to stop linked task.
    /// </summary>
    /// <param name="newConfig"></param>
    /// <returns>New data model to update listeners.</returns>
    ValueTask<TriggerDataModel> SetLocalConfiguration(GatewayPushConfiguration newConfig);

    /// <summary>
    /// Updates trigger state after synchronization or trigger pull from Webhook Gateway if the synced version is newer.
    /// </summary>
    /// <param name="newConfig"></param>
    /// <param name="version">Synced version.</param>
    /// <param name="authState"></param>
    /// <returns>New data model to notify about changes.</returns>
    ValueTask<TriggerDataModel> SetSyncedConfiguration(GatewayPushConfiguration newConfig, int version,
        GatewayPushAuthorizationState authState);

    /// <summary>
    /// Changes the sync state to "Not found".
    /// Forces the trigger to stop linked task.
    /// </summary>
    /// <returns>True if the sync state was changed.</returns>
    ValueTask<bool> MarkAsNotFound();

    /// <summary>
    /// Changes the sync state to "Unreachable".
    /// Then uses non-synced configuration if it exists.
    /// </summary>
    /// <returns>True if the sync state was changed.</returns>
    ValueTask<bool> MarkAsUnreachable();

    /// <summary>
    /// Changes the sync state to "Out of sync".
    /// </summary>
    /// <param name="latestVersion"></param>
    /// <returns>True if the sync state was changed.</returns>
    ValueTask<bool> MarkAsOutOfSync(int latestVersion);

    /// <summary>
    /// Changes the sync state to "Owner tenant mismatch".
    /// </summary>
    /// <returns>True if the sync state was changed.</returns>
    ValueTask<bool> MarkAsTenantNotConfigured();

    /// <summary>
    /// Changes the sync state to "Owner tenant mismatch".
    /// </summary>
    /// <param name="triggerTenantId">Actual tenant id.</param>
    /// <returns>True if the sync state was changed.</returns>
    ValueTask<bool> MarkAsTenantMismatch(string triggerTenantId);

    /// <summary>
    /// Used to record the failure details if push processing failed.
    /// </summary>
    /// <param name="errorMessage"></param>
    /// <returns></returns>
    ValueTask RecordProcessingFailure(string errorMessage);

    /// <summary>
    /// fire "task bound" event for task status updater listeners.
    /// <remarks>Webhook push triggers do not start tasks for themselves, they notify customer websites to do so.</remarks>
    /// </summary>
    /// <returns></returns>
    ValueTask StartLinkedTask();

}
