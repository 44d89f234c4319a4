using System.Threading;
using System.Threading.Tasks;
using Morph.Server.Sdk.Model;

namespace Morph.Server.Sdk.Client
{
    /// <summary>
    /// Gets a new token for a session the server no longer accepts (answered 401), so that the request
    /// can be sent once more.
    /// </summary>
    public interface ILegacyApiSessionRefresher
    {
        /// <summary>True when the session now holds a fresh token.</summary>
        Task<bool> RefreshSessionAsync(ApiSession apiSession, CancellationToken cancellationToken);
    }
}
