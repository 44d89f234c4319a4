using System;
using System.Threading;
using Morph.Server.Sdk.Client;

namespace Morph.Server.Sdk.Model
{
    /// <summary>
    /// A signed-in (or anonymous) session on a server: the token every request of the session carries.
    /// Disposing a signed-in session signs it out on the server.
    /// </summary>
    public class ApiSession : IDisposable
    {
        private IMorphServerApiClient client;

        protected ApiSession(IMorphServerApiClient client, string authToken, bool isAnonymous, string spaceName)
        {
            this.client = client;
            AuthToken = authToken;
            IsAnonymous = isAnonymous;
            SpaceName = spaceName;
        }

        /// <summary>A session of this process only; two objects of one server session still differ.</summary>
        public Guid LocalIdentifier { get; } = Guid.NewGuid();

        /// <summary>The token sent as X-TordaNix-Auth; null for an anonymous session.</summary>
        public string AuthToken { get; protected set; }

        public bool IsAnonymous { get; }

        /// <summary>The space an anonymous session was opened for (null when it is not tied to one).</summary>
        public string SpaceName { get; }

        public bool IsClosed { get; private set; }

        public static ApiSession Anonymous(string spaceName)
        {
            return new ApiSession(null, null, isAnonymous: true, spaceName);
        }

        public static ApiSession Create(string authToken, IMorphServerApiClient client)
        {
            if (string.IsNullOrEmpty(authToken))
            {
                throw new ArgumentException("Authentication token is empty", nameof(authToken));
            }
            return new ApiSession(client, authToken, isAnonymous: false, spaceName: null);
        }

        /// <summary>
        /// A session read back from storage (see ApiSessionSerializationFactory): it has no client,
        /// so disposing it does not sign out.
        /// </summary>
        internal static ApiSession Restore(string authToken, bool isAnonymous, string spaceName)
        {
            return new ApiSession(null, authToken, isAnonymous, spaceName);
        }

        /// <summary>Takes the token a refresher got for this session.</summary>
        public void FillFrom(ApiSession other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }
            AuthToken = other.AuthToken;
        }

        public void Dispose()
        {
            if (IsClosed)
            {
                return;
            }
            IsClosed = true;
            var c = Interlocked.Exchange(ref client, null);
            if (c != null && !IsAnonymous && !string.IsNullOrEmpty(AuthToken))
            {
                try
                {
                    // Sign-out is best effort: a server that is gone lets the token expire by itself.
                    c.CloseSessionAsync(this, CancellationToken.None).Wait(TimeSpan.FromSeconds(5));
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
