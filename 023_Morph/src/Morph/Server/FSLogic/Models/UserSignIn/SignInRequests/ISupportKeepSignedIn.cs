namespace Morph.Server.FSLogic.Models.UserSignIn.SignInRequests
{
    /// <summary>
    /// Defines a sign-in request where users can choose to skip or keep signed-in
    /// after they have been successfully authenticated.
    /// </summary>
    public interface ISupportKeepSignedIn
    {
        /// <summary>
        /// A value indicating if the user decided to keep signed-in after he/she has been
        /// successfully authenticated flow. True if selected, false otherwise.
        /// </summary>
        bool KeepSignedIn { get; }
    }
}
