using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Reads the files of a space (and the static files of its catalog items) through the space's computing
    /// agent, for downloads, result conversions and the SFTP server.
    /// </summary>
    public interface IServerFileRetrieverService
    {
        /// <summary>
        /// A file of the space's public folder, by its path relative to that folder.
        /// </summary>
        Task<IFileRetrieval> GetServerFile(InitiatorContext initiatorContext, IServerSpace space, string path,
            string encodedTrackingId = null, string encodedItemType = null, CancellationToken token = default);

        /// <summary>
        /// A file under a given root folder, by its path relative to that folder.
        /// </summary>
        Task<IFileRetrieval> GetServerFile(InitiatorContext initiatorContext, IServerSpace space, string rootFolder, string path,
            string fileNameOverride, string secret, CancellationToken token);

        /// <summary>
        /// The static file of a catalog item.
        /// </summary>
        Task<IFileRetrieval> GetCatalogItemFile(InitiatorContext initiatorContext, IServerSpace space, Guid catalogItemId,
            string version, string result, CancellationToken token);

        /// <summary>
        /// Where a file of the space's public folder lies on the agent's machine.
        /// </summary>
        Task<string> GetServerFilePhysicalPathAsync(IServerSpace space, string path, CancellationToken token);

        /// <summary>
        /// Where the static file of a catalog item lies on the agent's machine.
        /// </summary>
        Task<string> GetCatalogItemFilePhysicalPath(IServerSpace space, Guid catalogItemId, CancellationToken token);
    }
}
