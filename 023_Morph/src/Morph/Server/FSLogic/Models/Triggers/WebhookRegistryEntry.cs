using System;

namespace Morph.Server.FSLogic.Models.Triggers
{
    /// <summary>
    /// What the server knows of a registered gateway push webhook: the gateway connection to pull its signals with
    /// and the space that consumes them.
    /// </summary>
    [Serializable]
    public sealed class WebhookRegistryEntry
    {
        public WebhookRegistryEntry(GatewayReference gatewayReference, string spaceName)
        {
            this.GatewayReference = gatewayReference;
            this.SpaceName = spaceName;
        }

        public GatewayReference GatewayReference { get; }

        public string SpaceName { get; }
    }
}
