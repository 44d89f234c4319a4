/*
 * Turns a gateway push trigger's operational state into an optional problem message paired with a
 * timestamp, returning null (F# None) when there is nothing to report. Sync status is examined
 * first, and the authorization state only matters once the trigger is synced. Sync problems carry
 * the time the sync state was recorded, while authorization problems are stamped with the current
 * time.
 */
namespace App.Connectors;

using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.Triggers;

internal static class GatewayPushStatusFormatter
{
    /// <summary>
    /// The local describe helper wraps each message and time in Some, so every non-null result has
    /// both a text and a timestamp.
    /// </summary>
    internal static FSharpOption<Tuple<string, DateTime>> DescribeOperationalState(GatewayPushOperationalState state)
    {
        static FSharpOption<Tuple<string, DateTime>> describe(string message, DateTime timestamp) =>
            FSharpOption<Tuple<string, DateTime>>.Some(new Tuple<string, DateTime>(message, timestamp));

        var syncStatus = state.syncState.status;
        var syncedAt = state.syncState.recordedAt;

        // A synced trigger can still be unusable, so its authorization state decides the message.
        // Any authorization case other than the four checked here falls through to null, meaning
        // healthy.
        if (syncStatus.IsSynced)
        {
            var authState = state.authorizationState;
            if (authState.IsNotInitialized)
            {
                return describe("not initialized", DateTime.UtcNow);
            }
            if (authState is GatewayPushAuthorizationState.GatewayError gatewayError)
            {
                return describe($"Gateway error: {gatewayError._errorMessage}", DateTime.UtcNow);
            }
            if (authState is GatewayPushAuthorizationState.AuthorizationFailed authorizationFailed)
            {
                return describe($"Authorization failed: {authorizationFailed._errorMessage}", DateTime.UtcNow);
            }
            if (authState is GatewayPushAuthorizationState.Unknown unknown)
            {
                return describe($"Unknown state: {unknown._details}", DateTime.UtcNow);
            }
            return null;
        }

        // Sync cases are tested in order, and any status not matched below lands on the not-found
        // message at the end.
        if (syncStatus is GatewayPushSyncStatus.OutOfSync outOfSync)
        {
            return describe(
                $"Trigger is out of sync (local: {outOfSync._currentVersion}, gateway: {outOfSync._latestVersion})",
                syncedAt);
        }
        if (syncStatus.IsGatewayUnreachable)
        {
            return describe("Gateway is unreachable", syncedAt);
        }
        if (syncStatus.IsTenantNotConfigured)
        {
            return describe("Gateway tenant is not configured", syncedAt);
        }
        if (syncStatus is GatewayPushSyncStatus.TenantMismatch tenantMismatch)
        {
            return describe($"Trigger belongs to different tenant: {tenantMismatch._triggerTenantId}", syncedAt);
        }

        return describe("Trigger not found on gateway", syncedAt);
    }
}
