using System;
using Morph.Server.FSLogic.Models.IdentitiesEntities;


namespace Morph.Server.FSLogic.Models.UserSignIn
{
    /// <summary>
    /// Represents data returned whenever a user has successfully signed in and reached the morph application.
    /// This data is used to control further access, both to API methods and WebAdmin sites.
    /// </summary>
    [Serializable]
    public sealed class IdPSucceededSigninData
    {
        // ReSharper disable InconsistentNaming

        internal UserAccountEntity userAccountEntity;
        /// <summary>
        /// This is how the user signed in for this session.
        /// </summary>
        internal SigninLogin signinLogin;
        /// <summary>
        /// This is stored in the DateTime's own kind; it carries no offset.
        /// </summary>
        internal DateTime lastSucceededSignIn;

        public IdPSucceededSigninData(UserAccountEntity userAccountEntity, SigninLogin signinLogin, DateTime lastSucceededSignIn)
        {
            this.userAccountEntity = userAccountEntity;
            this.signinLogin = signinLogin;
            this.lastSucceededSignIn = lastSucceededSignIn;
        }

        public UserAccountEntity UserAccountEntity => userAccountEntity;

        public SigninLogin SigninLogin => signinLogin;

        /// <summary>When the sign-in succeeded (UTC).</summary>
        public DateTime LastSucceededLogin => lastSucceededSignIn;

        // ReSharper restore InconsistentNaming
    }
}
