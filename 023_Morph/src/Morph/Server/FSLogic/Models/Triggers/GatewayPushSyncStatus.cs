using System;

namespace Morph.Server.FSLogic.Models.Triggers
{
    /// <summary>
    /// How a gateway push trigger stands against its copy at the gateway (an F# union): synced at a version, out of
    /// sync (local and gateway versions), not found, the gateway unreachable, no tenant configured, or the trigger
    /// belonging to another tenant.
    /// </summary>
    [Serializable]
    public abstract class GatewayPushSyncStatus : IEquatable<GatewayPushSyncStatus>
    {
        public static class Tags
        {
            public const int Synced = 0;
            public const int OutOfSync = 1;
            public const int NotFoundOnGateway = 2;
            public const int GatewayUnreachable = 3;
            public const int TenantNotConfigured = 4;
            public const int TenantMismatch = 5;
        }

        private static readonly GatewayPushSyncStatus _unique_NotFoundOnGateway = new Simple(Tags.NotFoundOnGateway);
        private static readonly GatewayPushSyncStatus _unique_GatewayUnreachable = new Simple(Tags.GatewayUnreachable);
        private static readonly GatewayPushSyncStatus _unique_TenantNotConfigured = new Simple(Tags.TenantNotConfigured);

        private GatewayPushSyncStatus()
        {
        }

        public abstract int Tag { get; }

        public static GatewayPushSyncStatus NewSynced(int version) => new Synced(version);
        public static GatewayPushSyncStatus NewOutOfSync(int currentVersion, int latestVersion) => new OutOfSync(currentVersion, latestVersion);
        public static GatewayPushSyncStatus NotFoundOnGateway => _unique_NotFoundOnGateway;
        public static GatewayPushSyncStatus GatewayUnreachable => _unique_GatewayUnreachable;
        public static GatewayPushSyncStatus TenantNotConfigured => _unique_TenantNotConfigured;
        public static GatewayPushSyncStatus NewTenantMismatch(string triggerTenantId) => new TenantMismatch(triggerTenantId);

        public bool IsSynced => this.Tag == Tags.Synced;
        public bool IsOutOfSync => this.Tag == Tags.OutOfSync;
        public bool IsNotFoundOnGateway => this.Tag == Tags.NotFoundOnGateway;
        public bool IsGatewayUnreachable => this.Tag == Tags.GatewayUnreachable;
        public bool IsTenantNotConfigured => this.Tag == Tags.TenantNotConfigured;
        public bool IsTenantMismatch => this.Tag == Tags.TenantMismatch;

        public bool Equals(GatewayPushSyncStatus other) => other is not null && other.Tag == this.Tag && this.Key == other.Key;

        public override bool Equals(object obj) => this.Equals(obj as GatewayPushSyncStatus);

        public override int GetHashCode() => HashCode.Combine(this.Tag, this.Key);

        private protected virtual (int, int, string) Key => default;

        [Serializable]
        private sealed class Simple : GatewayPushSyncStatus
        {
            private readonly int _tag;
            internal Simple(int tag) { this._tag = tag; }
            public override int Tag => this._tag;
        }

        [Serializable]
        public sealed class Synced : GatewayPushSyncStatus
        {
            internal readonly int _version;
            internal Synced(int version) { this._version = version; }
            public override int Tag => Tags.Synced;
            public int version => this._version;
            private protected override (int, int, string) Key => (this._version, 0, null);
        }

        [Serializable]
        public sealed class OutOfSync : GatewayPushSyncStatus
        {
            internal readonly int _currentVersion;
            internal readonly int _latestVersion;
            internal OutOfSync(int currentVersion, int latestVersion) { this._currentVersion = currentVersion; this._latestVersion = latestVersion; }
            public override int Tag => Tags.OutOfSync;
            public int currentVersion => this._currentVersion;
            public int latestVersion => this._latestVersion;
            private protected override (int, int, string) Key => (this._currentVersion, this._latestVersion, null);
        }

        [Serializable]
        public sealed class TenantMismatch : GatewayPushSyncStatus
        {
            internal readonly string _triggerTenantId;
            internal TenantMismatch(string triggerTenantId) { this._triggerTenantId = triggerTenantId; }
            public override int Tag => Tags.TenantMismatch;
            public string triggerTenantId => this._triggerTenantId;
            private protected override (int, int, string) Key => (0, 0, this._triggerTenantId);
        }
    }

    /// <summary>
    /// The sync status of a gateway push trigger and when it was recorded (an F# record).
    /// </summary>
    [Serializable]
    public sealed class GatewayPushSyncState : IEquatable<GatewayPushSyncState>
    {
        internal GatewayPushSyncStatus status;

        internal DateTime recordedAt;

        public GatewayPushSyncState(GatewayPushSyncStatus status, DateTime recordedAt)
        {
            this.status = status;
            this.recordedAt = recordedAt;
        }

        public GatewayPushSyncStatus Status => this.status;

        public DateTime RecordedAt => this.recordedAt;

        public bool Equals(GatewayPushSyncState other) => other is not null && Equals(this.status, other.status) && this.recordedAt == other.recordedAt;

        public override bool Equals(object obj) => this.Equals(obj as GatewayPushSyncState);

        public override int GetHashCode() => HashCode.Combine(this.status, this.recordedAt);
    }
}
