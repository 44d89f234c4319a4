using System.Threading;
using System.Threading.Tasks;

namespace Morph.Agent.Authentication;

/// <summary>
/// True means a session token was stored. False means none was.
/// </summary>
public interface IAgentBootstrapService
{
    /// <summary>
    /// Reads the one-time bootstrap access code from stdin and exchanges it for the
    /// long-lived session token from MGMT.
    /// </summary>
    /// <returns>True on success, false after exhausting retries or on a permanent auth failure.</returns>
    Task<bool> ExchangeBootstrapAsync(CancellationToken cancellationToken = default);
}
