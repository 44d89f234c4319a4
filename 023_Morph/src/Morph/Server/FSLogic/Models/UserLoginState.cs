using System;
using System.Collections;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Whether a user login may be used to sign in: Enabled | Disabled.
    /// </summary>
    [Serializable]
    public sealed class UserLoginState : IEquatable<UserLoginState>, IStructuralEquatable
    {
        public static class Tags
        {
            public const int Enabled = 0;
            public const int Disabled = 1;
        }

        internal readonly int _tag;

        private static readonly UserLoginState _unique_Enabled = new UserLoginState(Tags.Enabled);
        private static readonly UserLoginState _unique_Disabled = new UserLoginState(Tags.Disabled);

        private UserLoginState(int tag)
        {
            this._tag = tag;
        }

        public int Tag => this._tag;

        public static UserLoginState Enabled => _unique_Enabled;

        public bool IsEnabled => this._tag == Tags.Enabled;

        public static UserLoginState Disabled => _unique_Disabled;

        public bool IsDisabled => this._tag == Tags.Disabled;

        public bool Equals(UserLoginState other) => other is not null && other._tag == this._tag;

        public override bool Equals(object obj) => this.Equals(obj as UserLoginState);

        public bool Equals(object obj, IEqualityComparer comparer) => this.Equals(obj as UserLoginState);

        public override int GetHashCode() => this._tag;

        public int GetHashCode(IEqualityComparer comparer) => this._tag;

        public override string ToString() => this.IsEnabled ? "Enabled" : "Disabled";
    }

    /// <summary>
    /// A login state read from the database with the outcome of its signature check: Verified of UserLoginState | Illegal of UserLoginState.
    /// </summary>
    [Serializable]
    public abstract class UserLoginValidatableState : IEquatable<UserLoginValidatableState>, IStructuralEquatable
    {
        public static class Tags
        {
            public const int Verified = 0;
            public const int Illegal = 1;
        }

        internal readonly UserLoginState item;

        private UserLoginValidatableState(UserLoginState item)
        {
            this.item = item;
        }

        public abstract int Tag { get; }

        public UserLoginState Item => this.item;

        public static UserLoginValidatableState NewVerified(UserLoginState item) => new Verified(item);

        public static UserLoginValidatableState NewIllegal(UserLoginState item) => new Illegal(item);

        public bool IsVerified => this.Tag == Tags.Verified;

        public bool IsIllegal => this.Tag == Tags.Illegal;

        [Serializable]
        public sealed class Verified : UserLoginValidatableState
        {
            internal Verified(UserLoginState item) : base(item)
            {
            }

            public override int Tag => Tags.Verified;
        }

        [Serializable]
        public sealed class Illegal : UserLoginValidatableState
        {
            internal Illegal(UserLoginState item) : base(item)
            {
            }

            public override int Tag => Tags.Illegal;
        }

        public bool Equals(UserLoginValidatableState other) => other is not null && other.Tag == this.Tag && Equals(other.item, this.item);

        public override bool Equals(object obj) => this.Equals(obj as UserLoginValidatableState);

        public bool Equals(object obj, IEqualityComparer comparer) => this.Equals(obj as UserLoginValidatableState);

        public override int GetHashCode() => HashCode.Combine(this.Tag, this.item);

        public int GetHashCode(IEqualityComparer comparer) => this.GetHashCode();

        public override string ToString() => (this.IsVerified ? "Verified " : "Illegal ") + this.item;
    }
}
