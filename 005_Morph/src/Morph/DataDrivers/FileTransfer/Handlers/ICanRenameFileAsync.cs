using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.FileTransfer.Handlers
{
    /// <summary>
    /// Handler capability: rename or move a remote file from oldPath to newPath.
    /// </summary>
    public interface ICanRenameFileAsync
    {
        /// <summary>
        /// renames file async
        /// </summary>
        /// <param name="handlerContext">context</param>
        /// <param name="oldPath">old path</param>
        /// <param name="newPath">new path</param>
        /// <param name="cancellationToken">cancelation token</param>
        /// <returns></returns>
        Task RenameFileAsync(FileTransferHandlerContext handlerContext, string oldPath, string newPath, CancellationToken cancellationToken);
    }
}
