using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.MorphServer
{
    /// <summary>Opens (or takes from the pool) a connection to one server space when invoked.</summary>
    public delegate Task<IServerConnection> ServerSpaceConnectionFactory(CancellationToken cancellationToken);
}
