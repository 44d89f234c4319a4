using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.FileTransfer.Handlers
{
    /// <summary>
    /// Handler capability: download into a caller-supplied stream. The size in the result may be
    /// null.
    /// </summary>
    public interface ICanDownloadFileStreamAsync
    {
        /// <summary>
        /// download file stream async
        /// </summary>
        /// <param name="fileTransferHandlerContext">file transfer context</param>
        /// <param name="remoteSourceFile">remote source file</param>
        /// <param name="destinationStream">destination stream</param>
        /// <param name="cancellationToken">cancellation token</param>
        /// <returns>File name and size</returns>
        Task<Tuple<string, long?>> DownloadFileAsync(FileTransferHandlerContext fileTransferHandlerContext,
            string remoteSourceFile, Stream destinationStream,
            CancellationToken cancellationToken);
    }
}
