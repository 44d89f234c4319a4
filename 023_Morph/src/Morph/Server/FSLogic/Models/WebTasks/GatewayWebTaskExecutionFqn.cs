using System;

namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// Full name of a web task execution on the gateway: tenant, web space, web task and the
    /// gateway's own execution id.
    /// </summary>
    [Serializable]
    public sealed class GatewayWebTaskExecutionFqn : IEquatable<GatewayWebTaskExecutionFqn>
    {
        public GatewayWebTaskExecutionFqn(string tenantId, string gatewayWebSpaceId, string gatewayWebTaskId,
            string gatewayWebTaskExecutionId)
        {
            this.TenantId = tenantId;
            this.GatewayWebSpaceId = gatewayWebSpaceId;
            this.GatewayWebTaskId = gatewayWebTaskId;
            this.GatewayWebTaskExecutionId = gatewayWebTaskExecutionId;
        }

        public string TenantId { get; }

        public string GatewayWebSpaceId { get; }

        public string GatewayWebTaskId { get; }

        public string GatewayWebTaskExecutionId { get; }

        public bool Equals(GatewayWebTaskExecutionFqn other)
            => other != null
               && string.Equals(TenantId, other.TenantId, StringComparison.Ordinal)
               && string.Equals(GatewayWebSpaceId, other.GatewayWebSpaceId, StringComparison.Ordinal)
               && string.Equals(GatewayWebTaskId, other.GatewayWebTaskId, StringComparison.Ordinal)
               && string.Equals(GatewayWebTaskExecutionId, other.GatewayWebTaskExecutionId, StringComparison.Ordinal);

        public override bool Equals(object obj) => obj is GatewayWebTaskExecutionFqn other && Equals(other);

        public override int GetHashCode()
            => HashCode.Combine(TenantId, GatewayWebSpaceId, GatewayWebTaskId, GatewayWebTaskExecutionId);

        public override string ToString() => $"{TenantId}/{GatewayWebSpaceId}/{GatewayWebTaskId}/{GatewayWebTaskExecutionId}";
    }
}
