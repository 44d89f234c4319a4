using System;

namespace Morph.Server.FSLogic.Models.UserSignIn
{
    /// <summary>
    /// The login a user signed in with. Only the internal case (the user name of an internal
    /// password identity) is built here; no caller reads the cases.
    /// </summary>
    [Serializable]
    public abstract class SigninLogin
    {
        public static class Tags
        {
            public const int Internal = 0;
        }

        public abstract int Tag { get; }

        public static SigninLogin NewInternal(UserName userName) => new Internal(userName);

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
