namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Defines PKCE challenge
    /// </summary>
    public interface IPkceCodeChallenge
    {
        /// <summary>
        /// Under PKCE the challenge is derived from Verifier using Method, e.g. S256.
        /// </summary>
        string Method { get; }
        string Challenge { get; }
        string Verifier { get; }
    }
}
