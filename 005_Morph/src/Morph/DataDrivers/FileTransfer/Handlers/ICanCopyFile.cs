/*
 * Handler capability that copies one file into a destination folder within a handler context.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.FileTransfer.Handlers;

public interface ICanCopyFile
{
    Task CopyFileAsync(FileTransferHandlerContext handlerContext, string filePath, string destinationFolderPath, CancellationToken cancellationToken);
}
