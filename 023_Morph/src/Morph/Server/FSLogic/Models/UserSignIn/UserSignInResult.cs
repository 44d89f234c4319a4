using System;

namespace Morph.Server.FSLogic.Models.UserSignIn
{
    /// <summary>
    /// The outcome of a sign-in: Success with the session token, or Failed with a reason the user
    /// may see.
    /// </summary>
    [Serializable]
    public abstract class UserSignInResult
    {
        public static class Tags
        {
            public const int Success = 0;
            public const int Failed = 1;
            public const int DeviceAuthPending = 2;
        }

        public abstract int Tag { get; }

        /// <summary>
        /// A sign-in that waits on the authorization of a device (the desktop sign-in); no sign-in built here answers so.
        /// </summary>
        public bool IsDeviceAuthPending => Tag == Tags.DeviceAuthPending;

        public static UserSignInResult NewSuccess(UserSignInSucceeded item) => new Success(item);
        public static UserSignInResult NewFailed(UserSigninFailed item) => new Failed(item);

        public sealed class Success : UserSignInResult
        {
            internal Success(UserSignInSucceeded item) { Item = item; }
            public UserSignInSucceeded Item { get; }
            public override int Tag => Tags.Success;
        }

        public sealed class Failed : UserSignInResult
        {
            internal Failed(UserSigninFailed item) { Item = item; }
            public UserSigninFailed Item { get; }
            public override int Tag => Tags.Failed;
        }
    }

    /// <summary>A signed-in session: its token, when it expires and whether it is kept.</summary>
    [Serializable]
    public sealed class UserSignInSucceeded
    {
        public UserSignInSucceeded(UserSessionBase userSession, string token, DateTime tokenExpiresOn, bool keepSignedIn)
        {
            UserSession = userSession;
            Token = token;
            TokenExpiresOn = tokenExpiresOn;
            KeepSignedIn = keepSignedIn;
        }

        public UserSessionBase UserSession { get; }
        public UserSessionId UserSessionId => UserSession.sessionId;
        public string Token { get; }
        public DateTime TokenExpiresOn { get; }
        public bool KeepSignedIn { get; }
    }

    /// <summary>A refused or failed sign-in, with the reason shown to the user.</summary>
    [Serializable]
    public sealed class UserSigninFailed
    {
        public UserSigninFailed(string userVisibleReason)
        {
            UserVisibleReason = userVisibleReason;
        }

        public string UserVisibleReason { get; }
    }
}
