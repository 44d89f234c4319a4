using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.FileTransfer.Handlers
{
    /// <summary>
    /// download entire folder
    /// </summary>
    public interface ICanDownloadEntireFolderAsync
    {
        /// <summary>
        /// downloads entire remote folder and all subfolders inclusive
        /// </summary>
        /// <param name="handlerContext">context</param>
        /// <param name="remoteFolerPath">remote folder path - must be an existing folder (use List and make sure result.FolderExists == true) before downloading</param>
        /// <param name="localFolder">local folder to download into</param>
        /// <param name="cancellationToken">cancelation token</param>
        Task DownloadEntireFolderAsync(FileTransferHandlerContext handlerContext, string remoteFolerPath,
            string localFolder, CancellationToken cancellationToken);
    }
}
