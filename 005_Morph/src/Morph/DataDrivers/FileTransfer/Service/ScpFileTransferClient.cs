/*
 * Transfer client for SCP that builds an SCP handler from the SSH connector and session pool.
 */
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.FileTransfer.Handlers;
using Morph.DataDrivers.FileTransfer.SessionPool;

namespace Morph.DataDrivers.FileTransfer.Service
{
    public class ScpFileTransferClient : FileTransferClient
    {
        public ScpFileTransferClient(SshDataConnector sshDataConnector, IFileSessionPool fileSessionPool) : base(new ScpFileTransferHandler(sshDataConnector, fileSessionPool))
        {
        }
    }
}
