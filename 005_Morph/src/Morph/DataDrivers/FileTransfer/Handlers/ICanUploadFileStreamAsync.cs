using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.FileTransfer.Handlers
{
    /// <summary>
    /// Same as ICanUploadFileAsync, but reads the content from a stream instead of a local path.
    /// </summary>
    public interface ICanUploadFileStreamAsync
    {
        /// <summary>
        /// upload file from stream async
        /// </summary>
        /// <param name="fileTransferHandlerContext">file transfer context</param>
        /// <param name="sourceStream">source stream</param>
        /// <param name="destinationPath">destination path</param>
        /// <param name="cancellationToken">cancellation token</param>
        /// <param name="overwriteIfExists">whether to overwrite if file exists already</param>
        Task UploadFileAsync(FileTransferHandlerContext fileTransferHandlerContext, Stream sourceStream,
            string destinationPath,
            CancellationToken cancellationToken, bool overwriteIfExists);
    }
}
