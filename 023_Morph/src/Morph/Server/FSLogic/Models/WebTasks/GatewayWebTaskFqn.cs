using System;

namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// Full name of a web task on the gateway: tenant, web space and the gateway's own task id.
    /// </summary>
    [Serializable]
    public sealed class GatewayWebTaskFqn : IEquatable<GatewayWebTaskFqn>
    {
        public GatewayWebTaskFqn(string tenantId, string externalWebSpaceId, string externalWebTaskId)
        {
            this.tenantId = tenantId;
            this.externalWebSpaceId = externalWebSpaceId;
            this.externalWebTaskId = externalWebTaskId;
        }

        public string tenantId { get; }

        public string externalWebSpaceId { get; }

        public string externalWebTaskId { get; }

        /// <summary>
        /// The gateway's task id, the name some callers read it by.
        /// </summary>
        public string GatewayWebTaskId => externalWebTaskId;

        public bool Equals(GatewayWebTaskFqn other)
            => other != null
               && string.Equals(tenantId, other.tenantId, StringComparison.Ordinal)
               && string.Equals(externalWebSpaceId, other.externalWebSpaceId, StringComparison.Ordinal)
               && string.Equals(externalWebTaskId, other.externalWebTaskId, StringComparison.Ordinal);

        public override bool Equals(object obj) => obj is GatewayWebTaskFqn other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(tenantId, externalWebSpaceId, externalWebTaskId);

        public override string ToString() => $"{tenantId}/{externalWebSpaceId}/{externalWebTaskId}";
    }
}
