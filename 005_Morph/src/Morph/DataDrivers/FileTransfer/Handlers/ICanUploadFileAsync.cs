using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.FileTransfer.Handlers
{
    /// <summary>
    /// Handler capability: upload one local file. overwriteIfExists decides whether an existing
    /// remote file is replaced.
    /// </summary>
    public interface ICanUploadFileAsync
    {
        /// <summary>
        /// upload file from local path async
        /// </summary>
        /// <param name="fileTransferHandlerContext">file transfer context</param>
        /// <param name="sourceFilePath">source file path</param>
        /// <param name="destinationPath">destination path</param>
        /// <param name="cancellationToken">cancellation token</param>
        /// <param name="overwriteIfExists">whether to overwrite if file exists already</param>
        Task UploadFileAsync(FileTransferHandlerContext fileTransferHandlerContext, string sourceFilePath, string destinationPath,
            CancellationToken cancellationToken, bool overwriteIfExists);
    }
}
