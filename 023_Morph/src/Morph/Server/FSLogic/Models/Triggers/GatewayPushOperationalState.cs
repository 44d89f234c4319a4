using System;

namespace Morph.Server.FSLogic.Models.Triggers
{
    /// <summary>
    /// Whether the last message a gateway push trigger took was processed (an F# union): ready, or the last
    /// message failed (its error and when).
    /// </summary>
    [Serializable]
    public abstract class GatewayPushProcessingState : IEquatable<GatewayPushProcessingState>
    {
        public static class Tags
        {
            public const int Ready = 0;
            public const int LastMessageFailed = 1;
        }

        private static readonly GatewayPushProcessingState _unique_Ready = new _Ready();

        private GatewayPushProcessingState()
        {
        }

        public abstract int Tag { get; }

        public static GatewayPushProcessingState Ready => _unique_Ready;

        public static GatewayPushProcessingState NewLastMessageFailed(string errorMessage, DateTime occurredAt) =>
            new LastMessageFailed(errorMessage, occurredAt);

        public bool IsReady => this.Tag == Tags.Ready;

        public bool IsLastMessageFailed => this.Tag == Tags.LastMessageFailed;

        public bool Equals(GatewayPushProcessingState other) =>
            other is not null && other.Tag == this.Tag
            && (this is not LastMessageFailed f
                || (string.Equals(f._errorMessage, ((LastMessageFailed)other)._errorMessage, StringComparison.Ordinal) && f._occurredAt == ((LastMessageFailed)other)._occurredAt));

        public override bool Equals(object obj) => this.Equals(obj as GatewayPushProcessingState);

        public override int GetHashCode() => this is LastMessageFailed f ? HashCode.Combine(f._errorMessage, f._occurredAt) : this.Tag;

        [Serializable]
        public sealed class _Ready : GatewayPushProcessingState
        {
            public override int Tag => Tags.Ready;
        }

        [Serializable]
        public sealed class LastMessageFailed : GatewayPushProcessingState
        {
            internal readonly string _errorMessage;
            internal readonly DateTime _occurredAt;
            internal LastMessageFailed(string errorMessage, DateTime occurredAt) { this._errorMessage = errorMessage; this._occurredAt = occurredAt; }
            public override int Tag => Tags.LastMessageFailed;
            public string errorMessage => this._errorMessage;
            public DateTime occurredAt => this._occurredAt;
        }
    }

    /// <summary>
    /// The running state of a gateway push trigger (an F# record): its sync state, its authorization and whether
    /// its last message was processed.
    /// </summary>
    [Serializable]
    public sealed class GatewayPushOperationalState : IEquatable<GatewayPushOperationalState>
    {
        internal GatewayPushSyncState syncState;

        internal GatewayPushAuthorizationState authorizationState;

        internal GatewayPushProcessingState processingState;

        public GatewayPushOperationalState(GatewayPushSyncState syncState, GatewayPushAuthorizationState authorizationState, GatewayPushProcessingState processingState)
        {
            this.syncState = syncState;
            this.authorizationState = authorizationState;
            this.processingState = processingState;
        }

        public GatewayPushSyncState SyncState => this.syncState;

        public GatewayPushAuthorizationState AuthorizationState => this.authorizationState;

        public GatewayPushProcessingState ProcessingState => this.processingState;

        public bool Equals(GatewayPushOperationalState other) =>
            other is not null && Equals(this.syncState, other.syncState) && Equals(this.authorizationState, other.authorizationState) && Equals(this.processingState, other.processingState);

        public override bool Equals(object obj) => this.Equals(obj as GatewayPushOperationalState);

        public override int GetHashCode() => HashCode.Combine(this.syncState, this.authorizationState, this.processingState);
    }
}
