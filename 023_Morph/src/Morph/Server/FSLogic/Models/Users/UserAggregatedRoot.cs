using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.IdentitiesEntities;

namespace Morph.Server.FSLogic.Models.Users
{
    /// <summary>
    /// A user account with what signs it in: its internal (password) identity, if any, and its
    /// logins at the identity providers.
    /// </summary>
    [Serializable]
    public sealed class UserAggregatedRoot
    {
        private UserAggregatedRoot(UserAccountEntity user, FSharpOption<IntIdentityEntity> intIdentity, UserLoginEntity[] allUserLogins)
        {
            User = user;
            IntIdentity = intIdentity;
            AllUserLogins = allUserLogins ?? Array.Empty<UserLoginEntity>();
        }

        public static UserAggregatedRoot From(UserAccountEntity user, FSharpOption<IntIdentityEntity> intIdentity, UserLoginEntity[] logins) =>
            new UserAggregatedRoot(user, intIdentity, logins);

        public UserAccountEntity User { get; }

        public UserId UserId => this.User.UserId;

        public FSharpOption<IntIdentityEntity> IntIdentity { get; }

        public UserLoginEntity[] AllUserLogins { get; }

        /// <summary>
        /// The state of the account as a whole: the account's own state, Illegal (keeping the raw state) when the
        /// account or any of its logins fails its signature check.
        /// </summary>
        public UserAccountValidatableState AggregatedState =>
            this.User.State.IsIllegal || System.Linq.Enumerable.Any(this.AllUserLogins, x => x.State.Tag == UserLoginValidatableState.Tags.Illegal)
                ? UserAccountValidatableState.NewIllegal(this.User.State.GetStateRaw())
                : this.User.State;
    }
}
