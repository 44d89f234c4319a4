using System.Threading;
using System.Threading.Tasks;
using Morph.AgentContracts.Authentication;

namespace Morph.Agent.Authentication;

/// <summary>
/// WaitForSessionAsync lets consumers start before bootstrap finishes without polling the
/// properties, which throw until a session is set.
/// </summary>
public interface IAgentSessionProvider
{
    /// <summary>Gets the current session token, throws if not set</summary>
    SessionToken SessionToken { get; }

    /// <summary>Gets the current session as a 64-char hex string, throws if not set</summary>
    string SessionTokenHex { get; }

    /// <summary>Awaits until a session token has been set</summary>
    Task<SessionToken> WaitForSessionAsync(CancellationToken cancellationToken = default);

    /// <summary>Stores the session token after successful bootstrap exchange</summary>
    void SetSession(SessionToken sessionToken);
}
