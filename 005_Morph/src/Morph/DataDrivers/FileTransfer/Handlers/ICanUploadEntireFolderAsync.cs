using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.FileTransfer.Handlers
{
    /// <summary>
    /// Handler capability: upload a local folder, optionally including subfolders, keeping only
    /// files that match filesMask.
    /// </summary>
    public interface ICanUploadEntireFolderAsync
    {
        /// <summary>
        /// uploads entire local folder to the destination path where it wonts exist
        /// </summary>
        /// <param name="handlerContext">context</param>
        /// <param name="localFolder">local folder to upload</param>
        /// <param name="includeSubFolders">whether to include subfolders</param>
        /// <param name="filesMask">files mask</param>
        /// <param name="destinationPath">remote destination folder path</param>
        /// <param name="cancellationToken">cancellation token</param>
        Task UploadEntireFolderAsync(FileTransferHandlerContext handlerContext, string localFolder, bool includeSubFolders, string filesMask, string destinationPath, CancellationToken cancellationToken);
    }
}
