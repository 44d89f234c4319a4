using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.FileTransfer.Handlers
{
    /// <summary>
    /// Handler capability: create one remote folder.
    /// </summary>
    public interface ICanCreateFolder
    {
        /// <summary>
        /// creates new folder
        /// </summary>
        /// <param name="handlerContext">context</param>
        /// <param name="newFolderPath">path to create</param>
        /// <param name="cancellationToken">cancelation token</param>
        /// <returns></returns>
        Task CreateFolderAsync(FileTransferHandlerContext handlerContext, string newFolderPath, CancellationToken cancellationToken);
    }
}
