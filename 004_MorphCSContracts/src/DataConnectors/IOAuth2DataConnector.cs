using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.OAuth2;

namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// A connector that signs in with OAuth2 and keeps the session token it was given.
    /// </summary>
    public interface IOAuth2DataConnector
    {
        OAuth2Configuration OAuth2Configuration { get; }

        /// <summary>
        /// Whether the connector is set to sign in with OAuth2 (a connector with several kinds of authentication
        /// may be set to another one).
        /// </summary>
        bool IsOAuth2AuthType { get; }

        /// <summary>
        /// The stored session token (from the connector's mutable state, or its cache when allowCache); null when
        /// the connector has not been authorized.
        /// </summary>
        Task<OAuth2SessionToken> GetSessionToken(bool allowCache, CancellationToken token);

        OAuth2ClientConfiguration BuildOAuth2ClientConfiguration();

        void SaveSessionToken(OAuth2SessionToken sessionToken);

        Task SaveSessionTokenAsync(OAuth2SessionToken sessionToken, CancellationToken token)
        {
            SaveSessionToken(sessionToken);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Every scope the connector may ask for.
        /// </summary>
        IEnumerable<string> AllPossibleScopes => Enumerable.Empty<string>();
    }
}
