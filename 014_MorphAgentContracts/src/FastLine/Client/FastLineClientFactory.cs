/*
 * Builds FastLineClient instances that carry the session token read from the supplied provider
 * when each client is created, and throws instead of creating a client when no token is available.
 */
using Morph.AgentContracts.Authentication;

namespace Morph.AgentContracts.FastLine.Client;

public sealed class FastLineClientFactory : IFastLineClientFactory
{
    private readonly Func<SessionToken> _sessionTokenProvider;

    public FastLineClientFactory(Func<SessionToken> sessionTokenProvider)
    {
        _sessionTokenProvider = sessionTokenProvider ?? throw new ArgumentNullException(nameof(sessionTokenProvider));
    }

    public FastLineClient CreateClient(bool computeHash = false)
    {
        // The provider is called on every CreateClient, so each client gets the token current at
        // that moment.
        var sessionToken = _sessionTokenProvider();
        if (sessionToken.IsEmpty)
            throw new InvalidOperationException("Session token is not available. Ensure agent is authenticated.");

        return new FastLineClient(new FastLineClientOptions
        {
            SessionToken = sessionToken,
            ComputeHash = computeHash
        });
    }
}
