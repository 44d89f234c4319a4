using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.FileTransfer.Handlers
{
    /// <summary>
    /// Handler capability: test whether a remote folder exists, given the handler context.
    /// </summary>
    public interface ICanCheckIsRemoteFolderExists
    {
        /// <summary>
        /// checks if folder exists
        /// </summary>
        /// <param name="fileTransferHandlerContext">file transfer context</param>
        /// <param name="remoteFolderPath">remote folder path</param>
        /// <param name="cancellationToken">cancellation token</param>
        /// <returns></returns>
        Task<bool> IsRemoteFolderExists(FileTransferHandlerContext fileTransferHandlerContext,
            string remoteFolderPath,
            CancellationToken cancellationToken);
    }
}
