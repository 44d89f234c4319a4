/*
 * Provides two S3 clients. One is a transfer client that wraps an S3 handler built from an
 * S3-compatible connector and a session pool. The other is a browser client that opens sessions
 * with an S3 command context and lists entries under a path. Its results are tagged with the
 * bucket name taken from that same context.
 */
using Morph.CSContracts.DataConnectors;
using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.FileTransfer.Handlers;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataDrivers.FileTransfer.SessionPool;

namespace Morph.DataDrivers.FileTransfer.Service
{
    public class S3FileTransferClient : FileTransferClient
    {
        public S3FileTransferClient(AmazonS3CompatibleDataConnector dataConnector, IFileSessionPool sessionPool)
            : base(new S3FileTransferHandler(dataConnector ?? throw new ArgumentNullException(nameof(dataConnector)), sessionPool))
        {
        }
    }
    
    public class S3FilesBrowserClient : FilesBrowserClientBase
    {
        public S3FilesBrowserClient(FileTransferHandlerBase fileTransferHandler) :
            base(fileTransferHandler)
        {
        }
        
        /// <summary>
        /// The handler's session is reused or opened for this context and paired with the handler,
        /// so later listing calls can resolve features from it.
        /// </summary>
        public async Task<FileBrowserSession> OpenSession(S3FileTransferCommandContext commandContext, 
            CancellationToken cancellationToken)
        {
            var fileTransferSession = await FileTransferHandler.GetOrOpenSession(commandContext, cancellationToken)
                .ConfigureAwait(false);
            
            return new FileBrowserSession(FileTransferHandler, fileTransferSession);
        }

        public async Task<S3FilesBrowsingResult> BrowseFilesAsync(FileBrowserSession session,
            BrowseEntityTypes entityTypes, 
            S3FileTransferCommandContext commandContext, string path, 
            CancellationToken cancellationToken)
        {
            // This check comes before the shared listing routine, because the bucket name is read
            // from the context afterwards.
            if (commandContext == null)
                throw new ArgumentNullException(nameof(commandContext));

            var filesBrowsingResult = await _ListFilesAsync(session, commandContext, entityTypes, path, cancellationToken);
            
            // The bucket comes from the command context, not from the session, so callers should
            // pass the context the session was opened with.
            return new S3FilesBrowsingResult((commandContext).BucketName, filesBrowsingResult);
        }
    }
}
