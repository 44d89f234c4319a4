using System;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.FileTransfer.Handlers
{
    /// <summary>
    /// Handler capability: delete a folder recursively. The folder must exist; failure surfaces as
    /// an ApplicationException.
    /// </summary>
    public interface ICanDeleteFolder
    {
        /// <summary>
        /// deletes passed folder recursively
        /// </summary>
        /// <param name="handlerContext">context</param>
        /// <param name="remoteFolderPath">remote folder path - remote folder must exist. If no folder exists, the method may throw</param>
        /// <param name="cancellationToken">cancelation token</param>
        /// <exception cref="ApplicationException">thrown if method fails</exception>
        Task DeleteFolderAsync(FileTransferHandlerContext handlerContext, string remoteFolderPath, CancellationToken cancellationToken);
    }
}
