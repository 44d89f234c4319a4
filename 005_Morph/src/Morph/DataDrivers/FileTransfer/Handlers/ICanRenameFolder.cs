using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.FileTransfer.Handlers
{
    /// <summary>
    /// Handler capability: rename a remote folder from oldPath to newPath.
    /// </summary>
    public interface ICanRenameFolder
    {
        /// <summary>
        /// renames folder
        /// </summary>
        /// <param name="handlerContext">context</param>
        /// <param name="oldPath">old folder path</param>
        /// <param name="newPath">new folder path</param>
        /// <param name="cancellationToken">cancelation token</param>
        /// <returns></returns>
        Task RenameFolderAsync(FileTransferHandlerContext handlerContext, string oldPath, string newPath, CancellationToken cancellationToken);
    }
}
