using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.FileTransfer.Handlers
{
    /// <summary>
    /// Handler capability: a step to run once uploading has finished.
    /// </summary>
    public interface IShouldDoPostUploadRoutineAsync
    {
        /// <summary>
        /// perform after upload
        /// </summary>
        /// <param name="handlerContext">handler context</param>
        /// <param name="cancellationToken">cancellation token</param>
        Task DoPostUploadRoutine(FileTransferHandlerContext handlerContext, CancellationToken cancellationToken);
    }
}
