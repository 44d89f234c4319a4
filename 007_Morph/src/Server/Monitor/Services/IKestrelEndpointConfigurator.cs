/*
 * A single asynchronous call that takes ServerSettings; when the caller omits the cancellation
 * token, the default token is used.
 */
using Morph.Server.BusinessLogic.Model;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.Monitor.Services
{
    /// <summary>
    /// Applies Kestrel endpoint settings.
    /// </summary>
    internal interface IKestrelEndpointConfigurator
    {
        Task ApplyAsync(ServerSettings settings, CancellationToken cancellationToken = default);
    }
}
