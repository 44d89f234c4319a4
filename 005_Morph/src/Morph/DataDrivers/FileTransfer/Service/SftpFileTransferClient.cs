/*
 * Transfer client for SFTP that builds an SFTP handler from the SSH connector and session pool.
 */
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.FileTransfer.Handlers;
using Morph.DataDrivers.FileTransfer.SessionPool;

namespace Morph.DataDrivers.FileTransfer.Service
{
    public class SftpFileTransferClient : FileTransferClient
    {
        public SftpFileTransferClient(SshDataConnector sshDataConnector, IFileSessionPool fileSessionPool) : base(new SftpFileTransferHandler(sshDataConnector, fileSessionPool))
        {
        }
    }
}
