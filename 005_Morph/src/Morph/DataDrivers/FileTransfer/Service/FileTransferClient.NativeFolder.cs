using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.FileTransfer.Handlers;
using Morph.DataDrivers.FileTransfer.Models;

namespace Morph.DataDrivers.FileTransfer.Service;

/// <summary>
/// The whole-folder transfers the Amazon S3 command driver calls, done by the handler's own folder features.
/// </summary>
public abstract partial class FileTransferClient
{
    public async Task DownloadFolderNativeAsync(FileTransferCommandContextBase commandContext, string localFolder, string remoteFolderPath, CancellationToken cancellationToken)
    {
        if (!_handler.TryResolveFeature<ICanDownloadEntireFolderAsync>(out var svc))
            throw new NotSupportedException($"The file server should implemenet {nameof(ICanDownloadEntireFolderAsync)} to be able to handle 'Download Folder' action!");
        var session = await _handler.GetOrOpenSession(commandContext, cancellationToken);
        await svc.DownloadEntireFolderAsync(new FileTransferHandlerContext(session, commandContext), remoteFolderPath, localFolder, cancellationToken);
    }

    public async Task UploadFolderNativeAsync(FileTransferCommandContextBase commandContext, string localFolder, bool includeSubFolders, string filesMask, string destinationRemoteFolderPath, CancellationToken cancellationToken)
    {
        if (!_handler.TryResolveFeature<ICanUploadEntireFolderAsync>(out var svc))
            throw new NotSupportedException($"The file server should implemenet '{nameof(ICanUploadEntireFolderAsync)}' to be able to handle 'Upload Folder' actions!");
        var session = await _handler.GetOrOpenSession(commandContext, cancellationToken);
        await svc.UploadEntireFolderAsync(new FileTransferHandlerContext(session, commandContext), localFolder, includeSubFolders, filesMask, destinationRemoteFolderPath, cancellationToken);
    }
}
