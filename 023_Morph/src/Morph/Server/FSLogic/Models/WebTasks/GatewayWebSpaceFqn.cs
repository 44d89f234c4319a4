using System;

namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// Names a web space on the gateway: the tenant and the web space's id there. Equality is
    /// structural (both ids, ordinal), as the F# record gives it.
    /// </summary>
    [Serializable]
    public sealed class GatewayWebSpaceFqn : IEquatable<GatewayWebSpaceFqn>
    {
        public GatewayWebSpaceFqn(string tenantId, string externalWebSpaceId)
        {
            this.tenantId = tenantId;
            this.externalWebSpaceId = externalWebSpaceId;
        }

        public string tenantId { get; }

        public string externalWebSpaceId { get; }

        public bool Equals(GatewayWebSpaceFqn other)
            => other != null
               && string.Equals(tenantId, other.tenantId, StringComparison.Ordinal)
               && string.Equals(externalWebSpaceId, other.externalWebSpaceId, StringComparison.Ordinal);

        public override bool Equals(object obj) => obj is GatewayWebSpaceFqn other && Equals(other);

        public override int GetHashCode()
            => HashCode.Combine(tenantId == null ? 0 : StringComparer.Ordinal.GetHashCode(tenantId),
                externalWebSpaceId == null ? 0 : StringComparer.Ordinal.GetHashCode(externalWebSpaceId));

        public override string ToString() => $"{tenantId}/{externalWebSpaceId}";
    }
}
