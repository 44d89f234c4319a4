using System;

namespace Morph.Server.FSLogic.Models.IdentitiesEntities
{
    /// <summary>
    /// Whether a user session is still open: Active | Closed (a closed session is removed by the
    /// sessions cleanup, as an expired one is).
    /// </summary>
    [Serializable]
    public sealed class SessionState : IEquatable<SessionState>
    {
        public static class Tags
        {
            public const int Active = 0;
            public const int Closed = 1;
        }

        private SessionState(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static SessionState Active { get; } = new SessionState(Tags.Active);

        public static SessionState Closed { get; } = new SessionState(Tags.Closed);

        public bool IsActive => this.Tag == Tags.Active;

        public bool IsClosed => this.Tag == Tags.Closed;

        public static SessionState FromDbString(string str) =>
            str switch
            {
                "Active" => Active,
                "Closed" => Closed,
                _ => throw new FormatException("Unknown SessionState " + str),
            };

        public string AsDbString() => this.IsActive ? "Active" : "Closed";

        public bool Equals(SessionState other) => other is not null && other.Tag == this.Tag;

        public override bool Equals(object obj) => this.Equals(obj as SessionState);

        public override int GetHashCode() => this.Tag;

        public override string ToString() => this.AsDbString();
    }
}
