using System;

namespace Morph.Server.FSLogic.Models.Triggers
{
    /// <summary>
    /// The kind of a trigger (an F# union with structural equality): the scheduler, a poller, a listener or a
    /// gateway push trigger, each of its own type.
    /// </summary>
    [Serializable]
    public abstract class NotificationSourceType : IEquatable<NotificationSourceType>
    {
        public static class Tags
        {
            public const int Scheduler = 0;
            public const int Poller = 1;
            public const int Listener = 2;
            public const int GatewayPush = 3;
        }

        private static readonly NotificationSourceType _unique_Scheduler = new _Scheduler();

        private NotificationSourceType()
        {
        }

        public abstract int Tag { get; }

        public static NotificationSourceType Scheduler => _unique_Scheduler;
        public static NotificationSourceType NewPoller(PollerType item) => new Poller(item);
        public static NotificationSourceType NewListener(ListenerType item) => new Listener(item);
        public static NotificationSourceType NewGatewayPush(GatewayPushType item) => new GatewayPush(item);

        public bool IsScheduler => this.Tag == Tags.Scheduler;
        public bool IsPoller => this.Tag == Tags.Poller;
        public bool IsListener => this.Tag == Tags.Listener;
        public bool IsGatewayPush => this.Tag == Tags.GatewayPush;

        private protected virtual int Kind => 0;

        public bool Equals(NotificationSourceType other) => other is not null && other.Tag == this.Tag && other.Kind == this.Kind;

        public override bool Equals(object obj) => this.Equals(obj as NotificationSourceType);

        public override int GetHashCode() => HashCode.Combine(this.Tag, this.Kind);

        [Serializable]
        public sealed class _Scheduler : NotificationSourceType
        {
            public override int Tag => Tags.Scheduler;
        }

        [Serializable]
        public sealed class Poller : NotificationSourceType
        {
            internal readonly PollerType item;
            internal Poller(PollerType item) { this.item = item; }
            public override int Tag => Tags.Poller;
            public PollerType Item => this.item;
            private protected override int Kind => (int)this.item;
        }

        [Serializable]
        public sealed class Listener : NotificationSourceType
        {
            internal readonly ListenerType item;
            internal Listener(ListenerType item) { this.item = item; }
            public override int Tag => Tags.Listener;
            public ListenerType Item => this.item;
            private protected override int Kind => (int)this.item;
        }

        [Serializable]
        public sealed class GatewayPush : NotificationSourceType
        {
            internal readonly GatewayPushType item;
            internal GatewayPush(GatewayPushType item) { this.item = item; }
            public override int Tag => Tags.GatewayPush;
            public GatewayPushType Item => this.item;
            private protected override int Kind => (int)this.item;
        }
    }
}
