/*
 * Browser client for SFTP that works only with the default command context. It obtains a session
 * through the handler and lists entries at a path supplied in a browse context. Every listing
 * requests both files and folders.
 */
using Morph.DataDrivers.FileTransfer.Handlers;
using Morph.DataDrivers.FileTransfer.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.FileTransfer.Service
{
    public class SftpFilesBrowserClient : FilesBrowserClientBase
    {
        public SftpFilesBrowserClient(FileTransferHandlerBase fileTransferHandler) : base(fileTransferHandler)
        {
        }

        public async Task<FileBrowserSession> GetOrOpenSession(CancellationToken cancellationToken)
        {
            // No caller context is accepted, so the session is always keyed on the default
            // context.
            var fileTransferSession = await FileTransferHandler.GetOrOpenSession(FileTransferCommandContextBase.DefaultContext, cancellationToken);
     
            return new FileBrowserSession(FileTransferHandler, fileTransferSession);
        }

        public async Task<FilesBrowsingResult> BrowseFilesAsync(FileBrowserSession session,
            BrowseSftpFilesContext browseSftpFilesContext, 
            CancellationToken cancellationToken)
        {
            // A null browse context throws here, before its Path is read.
            if (browseSftpFilesContext == null)
                throw new ArgumentNullException(nameof(browseSftpFilesContext));

            // The entity types are fixed to files and folders, and the path's validation and
            // normalization happen in the shared listing routine.
            return new FilesBrowsingResult((await _ListFilesAsync(session, FileTransferCommandContextBase.DefaultContext, BrowseEntityTypes.FilesAndFolders, browseSftpFilesContext.Path, cancellationToken))!);
        }
    }
}
