using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.FileTransfer.Handlers
{
    /// <summary>
    /// Handler capability: uploads go to a temporary remote file first, which then replaces the
    /// destination by a rename, so a failed upload never leaves partial content at the final path.
    /// FileTransferClient drives the steps through the members below.
    /// </summary>
    public interface IShouldUploadViaTempFileAsync : ICanCheckIsRemoteFileExists, ICanDeleteFileAsync, ICanRenameFileAsync
    {
        /// <summary>
        /// upload file from stream async
        /// </summary>
        /// <param name="handlerContext">file transfer context</param>
        /// <param name="sourceStream">source stream</param>
        /// <param name="destinationPath">destination (temporary) path</param>
        /// <param name="cancellationToken">cancellation token</param>
        /// <param name="overwrite">whether to overwrite if file exists already</param>
        Task UploadFileAsync(FileTransferHandlerContext handlerContext, Stream sourceStream, string destinationPath,
            CancellationToken cancellationToken, bool overwrite);
    }
}
