using System;
using Morph.Server.FSLogic.Models.IdentitiesEntities;

namespace Morph.Server.FSLogic.Models.Users
{
    /// <summary>
    /// A user account found (or created) through one of its logins: the account and the login of the identity
    /// provider it was found by.
    /// </summary>
    [Serializable]
    public sealed class UserAccountWithLogin
    {
        public UserAccountWithLogin(UserAccountEntity user, UserLoginEntity login)
        {
            this.User = user;
            this.Login = login;
        }

        public UserAccountEntity User { get; }

        public UserLoginEntity Login { get; }

        public UserId UserId => User.UserId;
    }
}
