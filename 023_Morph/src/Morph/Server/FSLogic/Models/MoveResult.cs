using System;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// How moving a connector into the spaceless repository ended: ErrorConnectorNotFound |
    /// OkNoActionNeeded | OkDeauthorized (the source copy was deauthorized) | OkNeedsManualReauthorization
    /// (the source copy could not be written back and must be reauthorized by hand); the Ok cases carry
    /// the connector id. F# union shape.
    /// </summary>
    [Serializable]
    public abstract class MoveResult
    {
        public static class Tags
        {
            public const int ErrorConnectorNotFound = 0;
            public const int OkNoActionNeeded = 1;
            public const int OkDeauthorized = 2;
            public const int OkNeedsManualReauthorization = 3;
        }

        private static readonly MoveResult _unique_ErrorConnectorNotFound = new _ErrorConnectorNotFound();

        private MoveResult()
        {
        }

        public abstract int Tag { get; }

        public static MoveResult ErrorConnectorNotFound => _unique_ErrorConnectorNotFound;
        public static MoveResult NewOkNoActionNeeded(Guid item) => new OkNoActionNeeded(item);
        public static MoveResult NewOkDeauthorized(Guid item) => new OkDeauthorized(item);
        public static MoveResult NewOkNeedsManualReauthorization(Guid item) => new OkNeedsManualReauthorization(item);

        public bool IsErrorConnectorNotFound => this.Tag == Tags.ErrorConnectorNotFound;
        public bool IsOkNoActionNeeded => this.Tag == Tags.OkNoActionNeeded;
        public bool IsOkDeauthorized => this.Tag == Tags.OkDeauthorized;
        public bool IsOkNeedsManualReauthorization => this.Tag == Tags.OkNeedsManualReauthorization;

        [Serializable]
        internal sealed class _ErrorConnectorNotFound : MoveResult
        {
            public override int Tag => Tags.ErrorConnectorNotFound;
        }

        [Serializable]
        public sealed class OkNoActionNeeded : MoveResult
        {
            internal OkNoActionNeeded(Guid item) { this.Item = item; }
            public override int Tag => Tags.OkNoActionNeeded;
            public Guid Item { get; }
        }

        [Serializable]
        public sealed class OkDeauthorized : MoveResult
        {
            internal OkDeauthorized(Guid item) { this.Item = item; }
            public override int Tag => Tags.OkDeauthorized;
            public Guid Item { get; }
        }

        [Serializable]
        public sealed class OkNeedsManualReauthorization : MoveResult
        {
            internal OkNeedsManualReauthorization(Guid item) { this.Item = item; }
            public override int Tag => Tags.OkNeedsManualReauthorization;
            public Guid Item { get; }
        }
    }
}
