/*
 * Callback that opens a FileTransferSession for a command context;
 * IFileSessionPool.GetOrOpenSession takes it as openSession.
 */
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.FileTransfer.Models;

namespace Morph.DataDrivers.FileTransfer.SessionPool
{
    public delegate Task<FileTransferSession> OpenSessionDelegate(FileTransferCommandContextBase commandContext, CancellationToken cancellationToken);
}
