/*
 * Builds a FileManagerEngine asynchronously from connector and server-link providers and a file
 * session pool.
 */
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.FileManager.Locations;
using Morph.DataDrivers.FileTransfer.SessionPool;
using Morph.DataDrivers.MorphServer;

namespace Morph.DataDrivers.FileManager
{
    public interface IFileManagerEngineFactory
    {
        /// <summary>
        /// Only the two providers and the session pool are required; the repository, connection
        /// provider and license filter default to null, and the token to none.
        /// </summary>
        Task<FileManagerEngine> BuildEngineAsync(
            FileManagerEngine.ConnectorProvider connectorProvider,
            FileManagerEngine.ServerLinkProvider serverLinkProvider,
            IFileSessionPool fileSessionPool,
            LocationRepository? locationRepository = null,
            IServerConnectionProvider? serverConnectionProvider = null,
            IFileManagerLicenseFilter? licenseFilter = null,
            CancellationToken cancellationToken = default(CancellationToken)
        );
    }
}
