using System;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;

namespace Morph.Server.FSLogic.Events
{
    // The events the identity commands handlers raise when user accounts, their logins and user groups
    // are created, changed or removed; the notifications, usage trackers and capsule cleanup take them.

    /// <summary>A change of a login of a user account.</summary>
    [Serializable]
    public abstract class UserLoginEventBase : EventBaseWithInitiator
    {
        protected UserLoginEventBase()
        {
        }

        protected UserLoginEventBase(InitiatorContext initiatorContext)
            : base(initiatorContext)
        {
        }
    }

    public sealed partial class UserLoginAddedEvent
    {
        public UserLoginAddedEvent(InitiatorContext initiatorContext, UserAccountEntity userAccount, UserLoginEntity addedUserLogin)
            : base(initiatorContext)
        {
            this.userAccount = userAccount;
            this.addedUserLogin = addedUserLogin;
        }

        public UserAccountEntity UserAccount => this.userAccount;

        public UserLoginEntity AddedUserLogin => this.addedUserLogin;
    }

    /// <summary>A login was removed from the user account (the account as it is after).</summary>
    [Serializable]
    public sealed class UserLoginDeletedEvent : UserLoginEventBase
    {
        public UserLoginDeletedEvent(InitiatorContext initiatorContext, UserAccountEntity userAccount, UserLoginEntity deletedUserLogin)
            : base(initiatorContext)
        {
            this.UserAccount = userAccount;
            this.DeletedUserLogin = deletedUserLogin;
        }

        public UserAccountEntity UserAccount { get; }

        public UserLoginEntity DeletedUserLogin { get; }
    }

    [Serializable]
    public sealed class UserAccountCreatedEvent : EventBaseWithInitiator
    {
        public UserAccountCreatedEvent(InitiatorContext initiatorContext, UserAccountEntity userAccount)
            : base(initiatorContext)
        {
            this.UserAccount = userAccount;
        }

        public UserAccountEntity UserAccount { get; }
    }

    /// <summary>A user account changed, from <see cref="OriginalUserAccount"/> to <see cref="UpdatedUserAccount"/>.</summary>
    [Serializable]
    public sealed class UserAccountUpdatedEvent : EventBaseWithInitiator
    {
        public UserAccountUpdatedEvent(InitiatorContext initiatorContext, UserAccountEntity originalUserAccount, UserAccountEntity updatedUserAccount)
            : base(initiatorContext)
        {
            this.OriginalUserAccount = originalUserAccount;
            this.UpdatedUserAccount = updatedUserAccount;
        }

        public UserAccountEntity OriginalUserAccount { get; }

        public UserAccountEntity UpdatedUserAccount { get; }
    }

    /// <summary>A user account was deleted; <see cref="OriginalUserAccount"/> is the account as it was.</summary>
    [Serializable]
    public sealed class UserAccountDeletedEvent : EventBaseWithInitiator
    {
        public UserAccountDeletedEvent(InitiatorContext initiatorContext, UserAccountEntity originalUserAccount)
            : base(initiatorContext)
        {
            this.OriginalUserAccount = originalUserAccount;
        }

        public UserAccountEntity OriginalUserAccount { get; }
    }

    [Serializable]
    public sealed class UserGroupCreatedEvent : EventBaseWithInitiator
    {
        public UserGroupCreatedEvent(InitiatorContext initiatorContext, UserGroupEntity userGroup)
            : base(initiatorContext)
        {
            this.UserGroup = userGroup;
        }

        public UserGroupEntity UserGroup { get; }
    }

    [Serializable]
    public sealed class UserGroupDeletedEvent : EventBaseWithInitiator
    {
        public UserGroupDeletedEvent(InitiatorContext initiatorContext, UserGroupEntity userGroup)
            : base(initiatorContext)
        {
            this.UserGroup = userGroup;
        }

        public UserGroupEntity UserGroup { get; }
    }
}
