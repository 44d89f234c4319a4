using System;
using System.Collections;
using Morph.DataDrivers.MorphServer;

namespace Morph.Engine
{
    /// <summary>
    /// How a run reaches the server its actions may read from or write to: not at all, or through
    /// a factory that opens a connection to the server space.
    /// </summary>
    [Serializable]
    public abstract class ServerLinkType : IEquatable<ServerLinkType>, IStructuralEquatable
    {
        public static class Tags
        {
            public const int None = 0;
            public const int ConnectionFactory = 1;
        }

        internal ServerLinkType()
        {
        }

        public abstract int Tag { get; }

        public static ServerLinkType None { get; } = new _None();

        public static ServerLinkType NewConnectionFactory(ServerSpaceConnectionFactory item) => new ConnectionFactory(item);

        public bool IsNone => Tag == Tags.None;

        public bool IsConnectionFactory => Tag == Tags.ConnectionFactory;

        [Serializable]
        internal sealed class _None : ServerLinkType
        {
            public override int Tag => Tags.None;
        }

        [Serializable]
        public sealed class ConnectionFactory : ServerLinkType
        {
            internal readonly ServerSpaceConnectionFactory item;

            internal ConnectionFactory(ServerSpaceConnectionFactory item)
            {
                this.item = item;
            }

            public override int Tag => Tags.ConnectionFactory;

            public ServerSpaceConnectionFactory Item => item;
        }

        public bool Equals(ServerLinkType obj) => obj != null && Tag == obj.Tag
            && (IsNone || ReferenceEquals(((ConnectionFactory)this).item, ((ConnectionFactory)obj).item));

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as ServerLinkType);

        public override bool Equals(object obj) => Equals(obj as ServerLinkType);

        public int GetHashCode(IEqualityComparer comp) => GetHashCode();

        public override int GetHashCode() => IsNone ? 0 : 1 + (((ConnectionFactory)this).item?.GetHashCode() ?? 0);

        public override string ToString() => IsNone ? "None" : "ConnectionFactory";
    }
}
