using System;

namespace Morph.Server.FSLogic.Models.Triggers
{
    /// <summary>
    /// The running state a trigger keeps beside its configuration (an F# union); a gateway push trigger keeps its
    /// gateway push state.
    /// </summary>
    [Serializable]
    public abstract class TriggerOperationalState : IEquatable<TriggerOperationalState>
    {
        public static class Tags
        {
            public const int GatewayPushOperational = 0;
        }

        private TriggerOperationalState()
        {
        }

        public abstract int Tag { get; }

        public static TriggerOperationalState NewGatewayPushOperational(GatewayPushOperationalState item) => new GatewayPushOperational(item);

        public bool IsGatewayPushOperational => this.Tag == Tags.GatewayPushOperational;

        public bool Equals(TriggerOperationalState other) =>
            other is GatewayPushOperational o && this is GatewayPushOperational t && Equals(t.item, o.item);

        public override bool Equals(object obj) => this.Equals(obj as TriggerOperationalState);

        public override int GetHashCode() => this is GatewayPushOperational t ? HashCode.Combine(this.Tag, t.item) : this.Tag;

        [Serializable]
        public sealed class GatewayPushOperational : TriggerOperationalState
        {
            internal readonly GatewayPushOperationalState item;
            internal GatewayPushOperational(GatewayPushOperationalState item) { this.item = item; }
            public override int Tag => Tags.GatewayPushOperational;
            public GatewayPushOperationalState Item => this.item;
        }
    }
}
