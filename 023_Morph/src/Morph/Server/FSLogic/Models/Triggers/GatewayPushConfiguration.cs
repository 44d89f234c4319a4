namespace Morph.Server.FSLogic.Models.Triggers;

using System;

/// <summary>
/// Base class for webhook gateway push trigger configurations.
/// </summary>
[Serializable]
public abstract class GatewayPushConfiguration : TriggerSourceConfiguration
{
    // ReSharper disable InconsistentNaming

    internal GatewayReference gatewayReference;

    // ReSharper restore InconsistentNaming

    /// <summary>
    /// The gateway webhook the trigger is registered as (None until it is synced).
    /// </summary>
    public GatewayReference GatewayReference => this.gatewayReference;

    /// <summary>
    /// Gets the type of gateway push configuration.
    /// </summary>
    public abstract GatewayPushType GatewayPushType { get; }
}
