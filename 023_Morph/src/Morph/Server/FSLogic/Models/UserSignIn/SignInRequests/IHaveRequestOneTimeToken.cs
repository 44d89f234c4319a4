namespace Morph.Server.FSLogic.Models.UserSignIn.SignInRequests
{
    /// <summary>
    /// Specific sign-in milestone shenanigans with OIDC flow: since we need to pass
    /// a one-time token encoded directly in the request BEFORE user actually redeems it,
    /// we have to utilize strongly-typed (and cryptographically verified) values
    /// from the URL to make it happen.
    /// <br></br>
    /// Provides in-place auth for users that want to redeem a token in current session.
    /// </summary>
    public interface IHaveRequestOneTimeToken
    {
        /// <summary>
        /// Requested one-time token as provided by the user.
        /// </summary>
        string RequestOneTimeToken { get; }
    }
}
