using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.FileTransfer.Models;

namespace Morph.DataDrivers.FileTransfer.Handlers
{
    /// <summary>
    /// Handler capability: list remote entries. listRecursively defaults to false, which lists only
    /// the given path.
    /// </summary>
    public interface ICanListFilesAsync
    {
        /// <summary>
        /// list files async
        /// </summary>
        /// <param name="context">file tr interface</param>
        /// <param name="entityTypes"></param>
        /// <param name="path"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="listRecursively"></param>
        /// <returns></returns>
        Task<ListCloudFilesResult> ListFilesAsync(FileTransferHandlerContext context, BrowseEntityTypes entityTypes, string path,
            CancellationToken cancellationToken, bool listRecursively = false);
    }
}
