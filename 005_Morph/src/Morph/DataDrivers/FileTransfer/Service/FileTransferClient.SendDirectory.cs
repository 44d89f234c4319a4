/*
 * Creates a folder at a remote path through the client's handler. The path is first normalized and
 * a session is obtained or opened for the given context. If the handler can check whether a folder
 * exists and the folder is already there, the Fail option throws a conflict exception and every
 * other option returns without change. In all other cases the handler's folder-creation feature is
 * called.
 */
using Morph.DataDrivers.FileTransfer.Exceptions;
using Morph.CSContracts;
using Morph.DataDrivers.FileTransfer.Handlers;
using Morph.DataDrivers.FileTransfer.Models;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.FileTransfer.Service
{
    public abstract partial class FileTransferClient : IDisposable
    {
        public async Task SendDirectoryAsync(string remotePath, FileTransferCommandContextBase context, FailDoNothingOption failDoNothingOption, CancellationToken cancellationToken)
        {
            // Cancellation is checked before validation, so a cancelled token throws even when the
            // path is invalid.
            cancellationToken.ThrowIfCancellationRequested();
            if (string.IsNullOrWhiteSpace(remotePath))
                throw new ArgumentException("Remote path cannot be null or empty.", nameof(remotePath));

            // Normalize the remote path to some default format
            remotePath = _handler.PrepareRemoteFolderPath(remotePath);

            var session = await _handler.GetOrOpenSession(context, cancellationToken);
            // The same handler context, which pairs the session with the caller's context, is
            // passed to both the existence check and the create call.
            var fileTransferHandlerContext = new FileTransferHandlerContext(session, context);

            // Check if there is already exists a folder with the same name in the remote path
            if (_handler.TryResolveFeature<ICanCheckIsRemoteFolderExists>(out var commandHandlerWithCanCheckIsRemoteFolderExists) && await commandHandlerWithCanCheckIsRemoteFolderExists.IsRemoteFolderExists(fileTransferHandlerContext, remotePath, cancellationToken))
            {
                // Only Fail has a case here; any other option falls through to the return, so an
                // existing folder is left untouched.
                switch (failDoNothingOption)
                {
                    case FailDoNothingOption.Fail:
                        throw new ServerFolderConflictException(remotePath, StringResolver.Lookup(-1523406575) + remotePath + StringResolver.Lookup(-1523406629));
                }

                return;
            }

            // This line is also reached when the handler cannot check for existence, so creation
            // then runs without any conflict check.
            await _handler.GetFeature<ICanCreateFolder>().CreateFolderAsync(fileTransferHandlerContext, remotePath, cancellationToken);
        }
    }
}
