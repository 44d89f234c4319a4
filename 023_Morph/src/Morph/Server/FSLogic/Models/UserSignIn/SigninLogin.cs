using System;

namespace Morph.Server.FSLogic.Models.UserSignIn
{
    /// <summary>
    /// The login a user signed in with: the internal case (the user name of an internal password
    /// identity) or the external one (the user login of an external identity provider, with the
    /// claims it signed in with). No caller reads the cases.
    /// </summary>
    [Serializable]
    public abstract class SigninLogin
    {
        public static class Tags
        {
            public const int Internal = 0;
            public const int External = 1;
        }

        public abstract int Tag { get; }

        public static SigninLogin NewInternal(UserName userName) => new Internal(userName);

        public static SigninLogin NewExternal(IdentitiesEntities.UserLoginEntity login, ExtIdPClaimsData claims) => new External(login, claims);

        public sealed class External : SigninLogin
        {
            internal External(IdentitiesEntities.UserLoginEntity login, ExtIdPClaimsData claims)
            {
                this.Login = login;
                this.Claims = claims;
            }

            public IdentitiesEntities.UserLoginEntity Login { get; }

            public ExtIdPClaimsData Claims { get; }

            public override int Tag => Tags.External;
        }

        public sealed class Internal : SigninLogin
        {
            internal readonly UserName item;

            internal Internal(UserName item)
            {
                this.item = item;
            }

            public UserName Item => this.item;

            public override int Tag => Tags.Internal;
        }
    }
}
