using System;
using System.Collections;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Whether a user account may sign in: Active | Suspended.
    /// </summary>
    [Serializable]
    public sealed class UserAccountState : IEquatable<UserAccountState>, IStructuralEquatable, IComparable<UserAccountState>, IComparable, IStructuralComparable
    {
        public static class Tags
        {
            public const int Active = 0;
            public const int Suspended = 1;
        }

        internal readonly int _tag;

        private static readonly UserAccountState _unique_Active = new UserAccountState(Tags.Active);
        private static readonly UserAccountState _unique_Suspended = new UserAccountState(Tags.Suspended);

        private UserAccountState(int tag)
        {
            this._tag = tag;
        }

        public int Tag => this._tag;

        public static UserAccountState Active => _unique_Active;

        public bool IsActive => this._tag == Tags.Active;

        public static UserAccountState Suspended => _unique_Suspended;

        public bool IsSuspended => this._tag == Tags.Suspended;

        /// <summary>Reads the state column of the identities database.</summary>
        public static UserAccountState FromDbString(string str) =>
            str switch
            {
                "Active" => Active,
                "Suspended" => Suspended,
                _ => throw new FormatException("Unknown UserAccountState " + str),
            };

        /// <summary>The value <see cref="FromDbString"/> reads back.</summary>
        public string AsDbString() =>
            this._tag switch
            {
                Tags.Active => "Active",
                Tags.Suspended => "Suspended",
                _ => throw new InvalidOperationException("Unknown UserAccountState tag " + this._tag),
            };


        public bool Equals(UserAccountState other) => other is not null && other._tag == this._tag;

        public override bool Equals(object obj) => this.Equals(obj as UserAccountState);

        public bool Equals(object obj, IEqualityComparer comparer) => this.Equals(obj as UserAccountState);

        public override int GetHashCode() => this._tag;

        public int GetHashCode(IEqualityComparer comparer) => this._tag;

        public int CompareTo(UserAccountState other) => other is null ? 1 : this._tag.CompareTo(other._tag);

        public int CompareTo(object obj) => this.CompareTo(obj as UserAccountState);

        public int CompareTo(object obj, IComparer comparer) => this.CompareTo(obj as UserAccountState);

        public override string ToString() => new[] { "Active", "Suspended" }[this._tag];
    }
}
