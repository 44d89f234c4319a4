using System;
using System.Collections;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Whether a user group takes part in role resolution: Enabled | Suspended.
    /// </summary>
    [Serializable]
    public sealed class UserGroupState : IEquatable<UserGroupState>, IStructuralEquatable, IComparable<UserGroupState>, IComparable, IStructuralComparable
    {
        public static class Tags
        {
            public const int Enabled = 0;
            public const int Suspended = 1;
        }

        internal readonly int _tag;

        private static readonly UserGroupState _unique_Enabled = new UserGroupState(Tags.Enabled);
        private static readonly UserGroupState _unique_Suspended = new UserGroupState(Tags.Suspended);

        private UserGroupState(int tag)
        {
            this._tag = tag;
        }

        public int Tag => this._tag;

        public static UserGroupState Enabled => _unique_Enabled;

        public bool IsEnabled => this._tag == Tags.Enabled;

        public static UserGroupState Suspended => _unique_Suspended;

        public bool IsSuspended => this._tag == Tags.Suspended;

        /// <summary>Reads the state column of the identities database.</summary>
        public static UserGroupState FromDbString(string str) =>
            str switch
            {
                "Enabled" => Enabled,
                "Suspended" => Suspended,
                _ => throw new FormatException("Unknown UserGroupState " + str),
            };

        /// <summary>The value <see cref="FromDbString"/> reads back.</summary>
        public string AsDbString() =>
            this._tag switch
            {
                Tags.Enabled => "Enabled",
                Tags.Suspended => "Suspended",
                _ => throw new InvalidOperationException("Unknown UserGroupState tag " + this._tag),
            };


        public bool Equals(UserGroupState other) => other is not null && other._tag == this._tag;

        public override bool Equals(object obj) => this.Equals(obj as UserGroupState);

        public bool Equals(object obj, IEqualityComparer comparer) => this.Equals(obj as UserGroupState);

        public override int GetHashCode() => this._tag;

        public int GetHashCode(IEqualityComparer comparer) => this._tag;

        public int CompareTo(UserGroupState other) => other is null ? 1 : this._tag.CompareTo(other._tag);

        public int CompareTo(object obj) => this.CompareTo(obj as UserGroupState);

        public int CompareTo(object obj, IComparer comparer) => this.CompareTo(obj as UserGroupState);

        public override string ToString() => new[] { "Enabled", "Suspended" }[this._tag];
    }
}
