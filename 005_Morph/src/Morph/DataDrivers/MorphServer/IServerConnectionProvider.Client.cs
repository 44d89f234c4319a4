using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.ServerLink;
using Morph.DataDrivers.ExtendedMorphSdk;

namespace Morph.DataDrivers.MorphServer
{
    public partial interface IServerConnectionProvider
    {
        /// <summary>The connection a connector describes; null when no session could be opened.</summary>
        Task<IServerConnection> GetOrOpenConnectionAsync(ConnectorConnectionSpec spec, CancellationToken token);

        /// <summary>A client of the server that no connection owns; the caller disposes it.</summary>
        IExtendedMorphServerApiClient CreateStandaloneClient(ServerIdentifier serverIdentifier);
    }
}
