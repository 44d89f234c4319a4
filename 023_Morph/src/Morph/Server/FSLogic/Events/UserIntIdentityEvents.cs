using System;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;

namespace Morph.Server.FSLogic.Events
{
    /// <summary>Raised when a user's internal password was set, with the account as it is now.</summary>
    [Serializable]
    public sealed class UserIntIdentitySet : EventBaseWithInitiator
    {
        public UserIntIdentitySet(InitiatorContext initiatorContext, UserAccountEntity userAccount, IntIdentityEntity intIdentity)
            : base(initiatorContext)
        {
            UserAccount = userAccount;
            IntIdentity = intIdentity;
        }

        public UserAccountEntity UserAccount { get; }

        public IntIdentityEntity IntIdentity { get; }
    }

    /// <summary>Raised when a user's internal password was removed, with the removed identity.</summary>
    [Serializable]
    public sealed class UserIntIdentityDeleted : EventBaseWithInitiator
    {
        public UserIntIdentityDeleted(InitiatorContext initiatorContext, UserAccountEntity userAccount, IntIdentityEntity intIdentity)
            : base(initiatorContext)
        {
            UserAccount = userAccount;
            IntIdentity = intIdentity;
        }

        public UserAccountEntity UserAccount { get; }

        public IntIdentityEntity IntIdentity { get; }
    }
}
