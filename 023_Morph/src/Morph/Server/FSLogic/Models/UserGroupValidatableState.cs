using System;
using System.Collections;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// A user group state read from the database with the outcome of its signature check: Verified of UserGroupState | Illegal of UserGroupState.
    /// </summary>
    [Serializable]
    public abstract class UserGroupValidatableState : IEquatable<UserGroupValidatableState>, IStructuralEquatable
    {
        public static class Tags
        {
            public const int Verified = 0;
            public const int Illegal = 1;
        }

        internal readonly UserGroupState item;

        private UserGroupValidatableState(UserGroupState item)
        {
            this.item = item;
        }

        public abstract int Tag { get; }

        /// <summary>The stored state, whether or not its signature was verified.</summary>
        public UserGroupState Item => this.item;

        public static UserGroupValidatableState NewVerified(UserGroupState item) => new Verified(item);

        public static UserGroupValidatableState NewIllegal(UserGroupState item) => new Illegal(item);

        public bool IsVerified => this.Tag == Tags.Verified;

        public bool IsIllegal => this.Tag == Tags.Illegal;

        /// <summary>The stored state without the outcome of the signature check.</summary>
        public UserGroupState GetStateRaw() => this.item;

        /// <summary>The row's signature matched: the state can be trusted.</summary>
        [Serializable]
        public sealed class Verified : UserGroupValidatableState
        {
            internal Verified(UserGroupState item) : base(item)
            {
            }

            public override int Tag => Tags.Verified;
        }

        /// <summary>The row's signature did not match: the state was changed outside the server.</summary>
        [Serializable]
        public sealed class Illegal : UserGroupValidatableState
        {
            internal Illegal(UserGroupState item) : base(item)
            {
            }

            public override int Tag => Tags.Illegal;
        }

        public bool Equals(UserGroupValidatableState other) => other is not null && other.Tag == this.Tag && Equals(other.item, this.item);

        public override bool Equals(object obj) => this.Equals(obj as UserGroupValidatableState);

        public bool Equals(object obj, IEqualityComparer comparer) => this.Equals(obj as UserGroupValidatableState);

        public override int GetHashCode() => HashCode.Combine(this.Tag, this.item);

        public int GetHashCode(IEqualityComparer comparer) => this.GetHashCode();

        public override string ToString() => (this.IsVerified ? "Verified " : "Illegal ") + this.item;
    }
}
