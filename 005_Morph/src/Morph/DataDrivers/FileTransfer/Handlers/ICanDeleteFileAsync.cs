using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.FileTransfer.Handlers
{
    /// <summary>
    /// Handler capability: delete a single remote file.
    /// </summary>
    public interface ICanDeleteFileAsync
    {
        /// <summary>
        /// deletes file async
        /// </summary>
        /// <param name="handlerContext">context</param>
        /// <param name="remoteFilePath">remote file path</param>
        /// <param name="cancellationToken">cancelation token</param>
        /// <returns></returns>
        Task DeleteFileAsync(FileTransferHandlerContext handlerContext, string remoteFilePath, CancellationToken cancellationToken);
    }
}
