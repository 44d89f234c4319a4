using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Disposable;
using Morph.DataDrivers.FileTransfer.Handlers;
using Morph.DataDrivers.FileTransfer.SessionPool;
using System;

namespace Morph.DataDrivers.FileTransfer.Service
{
    public static partial class FilesBrowserClientFactory
    {
        /// <summary>
        /// Unlike the other builders, this wraps the client in a DisposableContainer with an empty
        /// chain, so the caller disposes through the container.
        /// </summary>
        public static DisposableContainer<SftpFilesBrowserClient> Build(SshDataConnector sshDataConnector, IFileSessionPool fileSessionPool)
        {
            if (sshDataConnector == null)
                throw new ArgumentNullException(nameof(sshDataConnector));

            return new DisposableContainer<SftpFilesBrowserClient>(new SftpFilesBrowserClient(new SftpFileTransferHandler(sshDataConnector, fileSessionPool)), new DisposableChain());
        }
        
        /// <summary>
        /// The session pool is passed through unchecked; only the connector is null-checked here.
        /// </summary>
        public static S3FilesBrowserClient BuildFor(AmazonS3CompatibleDataConnector amazonS3DataConnector, IFileSessionPool fileSessionPool)
        {
            if (amazonS3DataConnector == null)
                throw new ArgumentNullException(nameof(amazonS3DataConnector));

            return new S3FilesBrowserClient(new S3FileTransferHandler(amazonS3DataConnector, fileSessionPool));
        }
    }
}
