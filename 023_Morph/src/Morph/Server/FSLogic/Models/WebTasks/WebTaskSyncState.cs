using System;

namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// How a server web task stands against its copy on the gateway.
    /// </summary>
    [Serializable]
    public abstract class WebTaskSyncState
    {
        public static class Tags
        {
            public const int NotPublished = 0;
            public const int Missing = 1;
            public const int OutOfSync = 2;
            public const int Synchronized = 3;
            public const int GatewayRetrievalError = 4;
        }

        private WebTaskSyncState()
        {
        }

        public abstract int Tag { get; }

        public static WebTaskSyncState NotPublished { get; } = new Simple(Tags.NotPublished);
        public static WebTaskSyncState Missing { get; } = new Simple(Tags.Missing);
        public static WebTaskSyncState OutOfSync { get; } = new Simple(Tags.OutOfSync);
        public static WebTaskSyncState NewSynchronized(DateTime item) => new Synchronized(item);
        public static WebTaskSyncState NewGatewayRetrievalError(GatewayWebSyncError item) => new GatewayRetrievalError(item);

        public bool IsNotPublished => this.Tag == Tags.NotPublished;
        public bool IsMissing => this.Tag == Tags.Missing;
        public bool IsOutOfSync => this.Tag == Tags.OutOfSync;
        public bool IsSynchronized => this.Tag == Tags.Synchronized;
        public bool IsGatewayRetrievalError => this.Tag == Tags.GatewayRetrievalError;

        [Serializable]
        private sealed class Simple : WebTaskSyncState
        {
            private readonly int tag;
            internal Simple(int tag) { this.tag = tag; }
            public override int Tag => this.tag;
        }

        [Serializable]
        public sealed class Synchronized : WebTaskSyncState
        {
            internal Synchronized(DateTime item) { this.Item = item; }
            public override int Tag => Tags.Synchronized;
            public DateTime Item { get; }
        }

        [Serializable]
        public sealed class GatewayRetrievalError : WebTaskSyncState
        {
            internal GatewayRetrievalError(GatewayWebSyncError item) { this.Item = item; }
            public override int Tag => Tags.GatewayRetrievalError;
            public GatewayWebSyncError Item { get; }
        }
    }
}
