using System;

namespace Morph.Server.FSLogic.Models.Triggers
{
    /// <summary>
    /// Where a gateway push trigger receives its signals: the gateway webhook (its id and secret) and the tenant
    /// that owns it (an F# record).
    /// </summary>
    [Serializable]
    public sealed class GatewayReference : IEquatable<GatewayReference>
    {
        internal string webhookId;

        internal string tenantId;

        internal string webhookSecret;

        public GatewayReference(string webhookId, string tenantId, string webhookSecret)
        {
            this.webhookId = webhookId;
            this.tenantId = tenantId;
            this.webhookSecret = webhookSecret;
        }

        public string WebhookId => this.webhookId;

        public string TenantId => this.tenantId;

        public string WebhookSecret => this.webhookSecret;

        /// <summary>
        /// The reference of a trigger not yet linked to a gateway webhook.
        /// </summary>
        public static GatewayReference None() => new GatewayReference(string.Empty, string.Empty, string.Empty);

        public bool Equals(GatewayReference other) =>
            other is not null
            && string.Equals(this.webhookId, other.webhookId, StringComparison.Ordinal)
            && string.Equals(this.tenantId, other.tenantId, StringComparison.Ordinal)
            && string.Equals(this.webhookSecret, other.webhookSecret, StringComparison.Ordinal);

        public override bool Equals(object obj) => this.Equals(obj as GatewayReference);

        public override int GetHashCode() => HashCode.Combine(this.webhookId, this.tenantId, this.webhookSecret);
    }
}
