using System;
using System.Collections;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// A user account state read from the database with the outcome of its signature check: Verified of UserAccountState | Illegal of UserAccountState.
    /// </summary>
    [Serializable]
    public abstract class UserAccountValidatableState : IEquatable<UserAccountValidatableState>, IStructuralEquatable
    {
        public static class Tags
        {
            public const int Verified = 0;
            public const int Illegal = 1;
        }

        internal readonly UserAccountState item;

        private UserAccountValidatableState(UserAccountState item)
        {
            this.item = item;
        }

        public abstract int Tag { get; }

        /// <summary>The stored state, whether or not its signature was verified.</summary>
        public UserAccountState Item => this.item;

        public static UserAccountValidatableState NewVerified(UserAccountState item) => new Verified(item);

        public static UserAccountValidatableState NewIllegal(UserAccountState item) => new Illegal(item);

        public bool IsVerified => this.Tag == Tags.Verified;

        public bool IsIllegal => this.Tag == Tags.Illegal;

        /// <summary>The stored state without the outcome of the signature check.</summary>
        public UserAccountState GetStateRaw() => this.item;

        public bool IsSuspendedOrIllegal() => this.IsIllegal || this.item.IsSuspended;

        /// <summary>The row's signature matched: the state can be trusted.</summary>
        [Serializable]
        public sealed class Verified : UserAccountValidatableState
        {
            internal Verified(UserAccountState item) : base(item)
            {
            }

            public override int Tag => Tags.Verified;
        }

        /// <summary>The row's signature did not match: the state was changed outside the server.</summary>
        [Serializable]
        public sealed class Illegal : UserAccountValidatableState
        {
            internal Illegal(UserAccountState item) : base(item)
            {
            }

            public override int Tag => Tags.Illegal;
        }

        public bool Equals(UserAccountValidatableState other) => other is not null && other.Tag == this.Tag && Equals(other.item, this.item);

        public override bool Equals(object obj) => this.Equals(obj as UserAccountValidatableState);

        public bool Equals(object obj, IEqualityComparer comparer) => this.Equals(obj as UserAccountValidatableState);

        public override int GetHashCode() => HashCode.Combine(this.Tag, this.item);

        public int GetHashCode(IEqualityComparer comparer) => this.GetHashCode();

        public override string ToString() => (this.IsVerified ? "Verified " : "Illegal ") + this.item;
    }
}
