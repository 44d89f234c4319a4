using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.FileTransfer.Handlers
{
    /// <summary>
    /// Handler capability: test whether a remote file exists.
    /// </summary>
    public interface ICanCheckIsRemoteFileExists
    {
        /// <summary>
        /// checks if file exists
        /// </summary>
        /// <param name="fileTransferHandlerContext"></param>
        /// <param name="remoteFilePath"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<bool> IsRemoteFileExists(FileTransferHandlerContext fileTransferHandlerContext,
            string remoteFilePath,
            CancellationToken cancellationToken);
    }
}
