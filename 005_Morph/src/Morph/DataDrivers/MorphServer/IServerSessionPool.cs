/*
 * Contract for getting a reusable server session asynchronously and cancellably, starting either
 * from a server link or directly from a data connector.
 */
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.ServerLink;

namespace Morph.DataDrivers.MorphServer
{
    public interface IServerSessionPool
    {
        Task<IPooledSession> GetOrOpenSessionAsync(ServerLink serverLink, CancellationToken token);
        Task<IPooledSession> GetOrOpenSessionAsync(MorphServerDataConnector connector, CancellationToken token);
    }
}
