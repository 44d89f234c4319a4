using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// A reference to a user account kept beside another record (who linked a group, who set a
    /// password): the user's name and id at that time, as the F# union <c>UserAccountRef of UserName * UserId</c>.
    /// </summary>
    [Serializable]
    public sealed class UserAccountRef : IEquatable<UserAccountRef>, IStructuralEquatable
    {
        internal readonly UserName item1;
        internal readonly UserId item2;

        private UserAccountRef(UserName item1, UserId item2)
        {
            this.item1 = item1;
            this.item2 = item2;
        }

        public static UserAccountRef NewUserAccountRef(UserName item1, UserId item2) => new UserAccountRef(item1, item2);

        public UserName Item1 => this.item1;

        public UserId Item2 => this.item2;

        /// <summary>The login and id under the names the repositories read them.</summary>
        internal UserName _login => this.item1;

        internal UserId _userId => this.item2;

        /// <summary>The name and id the reference holds.</summary>
        public Tuple<UserName, UserId> Decode() => Tuple.Create(this.item1, this.item2);

        /// <summary>
        /// Builds a reference from stored text; None when either value is empty or not a valid name or id.
        /// </summary>
        public static FSharpOption<UserAccountRef> TryBuildSafe(string userName, string userId)
        {
            try
            {
                return FSharpOption<UserAccountRef>.Some(new UserAccountRef(UserName.FromString(userName), UserId.FromString(userId)));
            }
            catch (ArgumentException)
            {
                return FSharpOption<UserAccountRef>.None;
            }
        }

        public bool Equals(UserAccountRef other) => other is not null && Equals(this.item1, other.item1) && Equals(this.item2, other.item2);

        public override bool Equals(object obj) => this.Equals(obj as UserAccountRef);

        public bool Equals(object obj, IEqualityComparer comparer) => this.Equals(obj as UserAccountRef);

        public override int GetHashCode() => HashCode.Combine(this.item1, this.item2);

        public int GetHashCode(IEqualityComparer comparer) => this.GetHashCode();

        public override string ToString() => $"UserAccountRef ({this.item1?.AsString()}, {this.item2})";
    }
}
