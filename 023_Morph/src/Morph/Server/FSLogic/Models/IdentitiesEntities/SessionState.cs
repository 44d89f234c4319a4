using System;

namespace Morph.Server.FSLogic.Models.IdentitiesEntities
{
    /// <summary>
    /// Whether a user session is still open: Active | Closed (a session is closed by <c>Close</c> or a close
    /// command; the session service lists the active ones).
    /// </summary>
    [Serializable]
    public sealed class SessionState : IEquatable<SessionState>
    {
        public static class Tags
        {
            public const int Active = 0;
            public const int Closed = 1;
        }

        internal readonly int _tag;

        private static readonly SessionState _unique_Active = new SessionState(Tags.Active);
        private static readonly SessionState _unique_Closed = new SessionState(Tags.Closed);

        private SessionState(int tag)
        {
            this._tag = tag;
        }

        public int Tag => this._tag;

        public static SessionState Active => _unique_Active;

        public bool IsActive => this._tag == Tags.Active;

        public static SessionState Closed => _unique_Closed;

        public bool IsClosed => this._tag == Tags.Closed;

        /// <summary>Reads the state column of the sessions table.</summary>
        public static SessionState FromDbString(string str) =>
            str switch
            {
                "Active" => Active,
                "Closed" => Closed,
                _ => throw new FormatException("Unknown SessionState " + str),
            };

        public bool Equals(SessionState other) => other is not null && other._tag == this._tag;

        public override bool Equals(object obj) => this.Equals(obj as SessionState);

        public override int GetHashCode() => this._tag;

        public override string ToString() => this._tag == Tags.Active ? "Active" : "Closed";
    }
}
