using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.ServerLink;

namespace Morph.DataDrivers.MorphServer
{
    /// <summary>Gives connections to server spaces, opening a session when none is kept for the space.</summary>
    /// <remarks>The members that need the extended client stand in IServerConnectionProvider.Client.cs.</remarks>
    public partial interface IServerConnectionProvider
    {
        /// <summary>The connection of a space; null when no session could be opened.</summary>
        Task<IServerConnection> GetOrOpenConnectionAsync(ServerSpaceIdentifier spaceIdentifier, CancellationToken token);
    }
}
