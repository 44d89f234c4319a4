using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.FileTransfer.Handlers
{
    /// <summary>
    /// Handler capability: download one remote file to a local destination.
    /// </summary>
    public interface ICanDownloadFileAsync
    {
        /// <summary>
        /// download file async
        /// </summary>
        /// <param name="fileTransferHandlerContext">file transfer context</param>
        /// <param name="remoteSourceFile">remote source file</param>
        /// <param name="destinationFileName">destination file name</param>
        /// <param name="cancellationToken">cancellation token</param>
        /// <returns>File name</returns>
        Task<string> DownloadFileAsync(FileTransferHandlerContext fileTransferHandlerContext,
            string remoteSourceFile,
            string destinationFileName,
            CancellationToken cancellationToken);
    }
}
