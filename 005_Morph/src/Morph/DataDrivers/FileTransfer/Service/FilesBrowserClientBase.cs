/*
 * Base class for file-browser clients that hold a transfer handler. It provides a shared listing
 * routine that subclasses call after obtaining a browser session. The routine validates the
 * context and path, normalizes the path, and passes the request to the listing feature of the
 * session's handler.
 */
using Morph.DataDrivers.FileTransfer.Handlers;
using Morph.DataDrivers.FileTransfer.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.FileTransfer.Service;

public abstract class FilesBrowserClientBase
{
    protected readonly FileTransferHandlerBase FileTransferHandler;

    public FilesBrowserClientBase(FileTransferHandlerBase fileTransferHandler)
    {
        FileTransferHandler = fileTransferHandler;
    }

    /// <summary>
    /// A null context throws ArgumentNullException, and a blank path throws ArgumentException,
    /// before any remote work starts.
    /// </summary>
    protected async Task<ListCloudFilesResult?> _ListFilesAsync(FileBrowserSession session, FileTransferCommandContextBase? context, BrowseEntityTypes entityTypes, string path, CancellationToken cancellationToken)
    {
        if (context == null)
            throw new ArgumentNullException(nameof(context));

        if (string.IsNullOrWhiteSpace(path))
            throw new ArgumentException(StringResolver.Lookup(-1523408775), nameof(path));

        // The path is normalized with this client's handler, but the listing feature is looked up
        // on the session's own handler.
        path = FileTransferHandler.PrepareRemoteFolderPath(path);

        if (session.BaseFileTransferHandler.TryResolveFeature<ICanListFilesAsync>(out var feature))
        {
            return await feature.ListFilesAsync(new FileTransferHandlerContext(session.FileTransferSession, context),
                entityTypes, path, cancellationToken);
        }

        // This line is reached only when the session's handler has no listing feature.
        throw new NotSupportedException(StringResolver.Lookup(-1523408797));
    }
}
