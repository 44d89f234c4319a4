using Morph.Server.Sdk.Client;

namespace Morph.Server.Sdk.Model
{
    /// <summary>
    /// A signed-in session whose token may be kept between runs (stored by a session repository and
    /// read back with <see cref="ApiSessionSerializationFactory"/>).
    /// </summary>
    public class PersitableApiSession : ApiSession
    {
        protected PersitableApiSession(IMorphServerApiClient client, string authToken, string spaceName)
            : base(client, authToken, isAnonymous: false, spaceName)
        {
        }

        public static PersitableApiSession CreatePersitable(string authToken, string spaceName, IMorphServerApiClient client)
        {
            if (string.IsNullOrEmpty(authToken))
            {
                throw new System.ArgumentException("Authentication token is empty", nameof(authToken));
            }
            return new PersitableApiSession(client, authToken, spaceName);
        }
    }
}
