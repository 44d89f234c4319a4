namespace Morph.CSContracts.OAuth2
{
    /// <summary>
    /// Interface for models that have OAuth2 session information with the person that authorized through OAuth
    /// </summary>
    public interface IHasOAuth2SessionAuthorizedByInfo
    {
        /// <summary>
        /// If successful, it is the email of the person that authorized through OAuth
        /// </summary>
        string AuthorizedBy { get; }

        /// <summary>
        /// The date and time when the OAuth2 authorization was created/refreshed
        /// </summary>
        DateTime AuthorizedOn { get; }

        /// <summary>
        /// The latest refresh token.
        /// </summary>
        string RefreshToken { get; }
    }
}
