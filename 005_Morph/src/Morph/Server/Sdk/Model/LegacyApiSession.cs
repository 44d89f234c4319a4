using Morph.Server.Sdk.Client;

namespace Morph.Server.Sdk.Model
{
    /// <summary>
    /// A session opened with a space name and the space's password (or on a space without one), as servers
    /// before identity providers knew it.
    /// </summary>
    public class LegacyApiSession : ApiSession
    {
        protected LegacyApiSession(IMorphServerApiClient client, string authToken, bool isAnonymous, string spaceName)
            : base(client, authToken, isAnonymous, spaceName)
        {
        }

        /// <summary>A session on a space without a password: no token, tied to the space.</summary>
        public static LegacyApiSession AnonymousLegacy(string spaceName)
        {
            return new LegacyApiSession(null, null, isAnonymous: true, spaceName);
        }

        /// <summary>A session signed in to a space with its password.</summary>
        public static LegacyApiSession CreateLegacy(string authToken, string spaceName, IMorphServerApiClient client)
        {
            if (string.IsNullOrEmpty(authToken))
            {
                throw new System.ArgumentException("Authentication token is empty", nameof(authToken));
            }
            return new LegacyApiSession(client, authToken, isAnonymous: false, spaceName);
        }
    }
}
