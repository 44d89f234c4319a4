using Morph.CSContracts;
using Morph.DataDrivers.FileTransfer.Exceptions;
using Morph.DataDrivers.FileTransfer.Handlers;
using Morph.DataDrivers.FileTransfer.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.FileTransfer.Service;

/// <summary>
/// Base piece of the client over one session-based handler: the handler, construction, disposal,
/// and the private steps the other pieces call.
/// </summary>
public abstract partial class FileTransferClient : IDisposable
{
    /// <summary>
    /// Set once in the constructor and never null afterwards, so members use it without checks.
    /// </summary>
    protected readonly FileTransferHandlerBase _handler;

    protected FileTransferClient(FileTransferHandlerBase handler)
    {
        _handler = handler ?? throw new ArgumentNullException(nameof(handler));
    }

    public void Dispose()
    {
        if ((object)_handler is IDisposable disposable)
        {
            disposable.Dispose();
        }
    }

    /// <summary>
    /// The handler as the feature; NotSupportedException when it does not support it.
    /// </summary>
    private TFeature RequireFeature<TFeature>() where TFeature : class
    {
        return _handler.GetFeature<TFeature>()
            ?? throw new NotSupportedException($"{_handler.GetType().Name} does not support {typeof(TFeature).Name}.");
    }

    /// <summary>
    /// Prepares a file path the way the handler's file system expects it.
    /// </summary>
    public string PrepareRemoteFilePath(string path)
    {
        return _handler.PrepareRemoteFilePath(path);
    }

    /// <summary>
    /// Lists the files and folders directly in a remote folder (not recursively).
    /// </summary>
    public async Task<ListCloudFilesResult> ListFilesAndFoldersAsync(FileTransferCommandContextBase context, string sourcePath, CancellationToken cancellationToken)
    {
        var session = await _handler.GetOrOpenSession(context, cancellationToken);
        var handlerContext = new FileTransferHandlerContext(session, context);
        return await ListEntitiesCoreAsync(handlerContext, BrowseEntityTypes.FilesAndFolders, sourcePath, cancellationToken, false);
    }

    /// <summary>
    /// Top-level files of a local folder; a blank mask lists every file.
    /// </summary>
    private string[] GetLocalFiles(string folder, string filesMask)
    {
        if (!string.IsNullOrWhiteSpace(filesMask))
            return Directory.GetFiles(folder, filesMask, SearchOption.TopDirectoryOnly);

        return Directory.GetFiles(folder);
    }

    /// <summary>
    /// Downloads one remote file into a local folder under its remote name; an existing local file
    /// is replaced, left alone or reported according to the option.
    /// </summary>
    private async Task DownloadFileCoreAsync(FileTransferHandlerContext context, string remoteFilePath, string localFolderPath, FileExistsOption fileExistsOption, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        Directory.CreateDirectory(localFolderPath);
        var localFilePath = Path.Combine(localFolderPath, Path.GetFileName(remoteFilePath.TrimEnd('/')));

        if (File.Exists(localFilePath))
        {
            switch (fileExistsOption)
            {
                case FileExistsOption.DoNothing:
                    return;
                case FileExistsOption.HaltProjectExecution:
                    throw new IOException($"The local file '{localFilePath}' already exists.");
            }
        }

        if (_handler.TryResolveFeature<ICanDownloadFileStreamAsync>(out var streamFeature))
        {
            using var fileStream = new FileStream(localFilePath, FileMode.Create, FileAccess.Write, FileShare.None, 81920, true);
            await streamFeature.DownloadFileAsync(context, remoteFilePath, fileStream, cancellationToken);
            await fileStream.FlushAsync(cancellationToken);
        }
        else
        {
            await RequireFeature<ICanDownloadFileAsync>().DownloadFileAsync(context, remoteFilePath, localFilePath, cancellationToken);
        }
    }

    /// <summary>
    /// Tells whether a file of that name may be uploaded into the remote folder: true when it is
    /// missing, when it is to be overwritten, or when the handler cannot check; false when an
    /// existing file is to be left alone; an existing file under HaltProjectExecution throws.
    /// </summary>
    private async Task<bool> TryUploadFileAsync(FileTransferHandlerContext context, string fileName, string remoteFolderPath, FileExistsOption fileExistsOption, CancellationToken cancellationToken)
    {
        if (fileExistsOption == FileExistsOption.Overwrite)
            return true;

        if (!_handler.TryResolveFeature<ICanCheckIsRemoteFileExists>(out var existsFeature))
            return true;

        var remoteFilePath = _handler.PathCombine(remoteFolderPath, fileName);
        if (!await existsFeature.IsRemoteFileExists(context, remoteFilePath, cancellationToken))
            return true;

        if (fileExistsOption == FileExistsOption.DoNothing)
            return false;

        throw new ServerFileAlreadyExistsException(fileName, remoteFolderPath);
    }

    /// <summary>
    /// The temp-file upload step under the argument order its callers use.
    /// </summary>
    private Task PushFileToServerViaTempFile(FileTransferHandlerContext context, Stream content, bool allowOverwrite, string remoteFolderPath, string remoteFileName, CancellationToken cancellationToken)
    {
        return PushFileViaTempFileAsync(context, remoteFolderPath, remoteFileName, content, allowOverwrite, cancellationToken);
    }

    /// <summary>
    /// Renames a folder within an open session; the options apply when the handler can check
    /// whether folders exist.
    /// </summary>
    private async Task RenameFolderAsync(FileTransferHandlerContext context, string sourceFolderPath, string targetFolderPath,
        FolderNotFoundOption sourceFolderNotFoundOption, FolderConflictOption targetFolderAlreadyExistsOption, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        if (_handler.TryResolveFeature<ICanCheckIsRemoteFolderExists>(out var existsFeature))
        {
            if (!await existsFeature.IsRemoteFolderExists(context, sourceFolderPath, cancellationToken))
            {
                if (sourceFolderNotFoundOption == FolderNotFoundOption.Fail)
                    throw new ServerFolderNotFoundException(sourceFolderPath, $"Cannot rename remote folder at path [{sourceFolderPath}] because it does not exist!");
                return;
            }

            if (await existsFeature.IsRemoteFolderExists(context, targetFolderPath, cancellationToken))
            {
                if (targetFolderAlreadyExistsOption == FolderConflictOption.HaltProjectExecution)
                    throw new ServerFolderConflictException(targetFolderPath, $"Cannot rename remote folder because there is an existing destination folder at path [{targetFolderPath}].");
                return;
            }
        }

        await RequireFeature<ICanRenameFolder>().RenameFolderAsync(context, sourceFolderPath, targetFolderPath, cancellationToken);
    }

    /// <summary>
    /// Creates a folder within an open session; an existing folder fails or is kept by the option.
    /// </summary>
    private async Task CreateFolderAsync(FileTransferHandlerContext context, string targetFolderPath, FailDoNothingOption targetFolderAlreadyExistsOption, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        if (_handler.TryResolveFeature<ICanCheckIsRemoteFolderExists>(out var existsFeature)
            && await existsFeature.IsRemoteFolderExists(context, targetFolderPath, cancellationToken))
        {
            if (targetFolderAlreadyExistsOption == FailDoNothingOption.Fail)
                throw new ServerFolderConflictException(targetFolderPath, $"Cannot create remote folder at path [{targetFolderPath}] because it already exists.");
            return;
        }

        await RequireFeature<ICanCreateFolder>().CreateFolderAsync(context, targetFolderPath, cancellationToken);
    }

    /// <summary>
    /// Copies a remote folder with its subfolders into the destination folder, within an open
    /// session. An existing copy fails under Fail; otherwise files are merged into it, existing
    /// ones replaced under Overwrite and kept under CopyMissingFiles.
    /// </summary>
    private async Task CopyFolderAsync(FileTransferHandlerContext context, string sourceFolderPath, string destinationPath,
        CopyFolderExistsOption copyFolderExistsOption, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var copyFeature = RequireFeature<ICanCopyFile>();
        var listFeature = RequireFeature<ICanListFilesAsync>();
        _handler.TryResolveFeature<ICanCheckIsRemoteFolderExists>(out var folderExistsFeature);
        _handler.TryResolveFeature<ICanCheckIsRemoteFileExists>(out var fileExistsFeature);

        var sourceName = Path.GetFileName(sourceFolderPath.TrimEnd('/'));
        var targetFolderPath = _handler.PrepareRemoteFolderPath(_handler.PathCombine(destinationPath, sourceName));

        if (folderExistsFeature != null && await folderExistsFeature.IsRemoteFolderExists(context, targetFolderPath, cancellationToken)
            && copyFolderExistsOption == CopyFolderExistsOption.Fail)
            throw new ServerFolderConflictException(targetFolderPath, $"Cannot copy remote folder because there is an existing destination folder at path [{targetFolderPath}].");

        var folders = new Stack<(string source, string target)>();
        folders.Push((sourceFolderPath, targetFolderPath));
        while (folders.Count > 0)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var (source, target) = folders.Pop();
            await CreateFolderAsync(context, target, FailDoNothingOption.DoNothing, cancellationToken);

            var contents = await listFeature.ListFilesAsync(context, BrowseEntityTypes.FilesAndFolders, source, cancellationToken);
            foreach (var folder in contents.Folders)
                folders.Push((_handler.PrepareRemoteFolderPath(folder.Path), _handler.PrepareRemoteFolderPath(_handler.PathCombine(target, folder.Name))));

            foreach (var file in contents.Files)
            {
                var targetFilePath = _handler.PrepareRemoteFilePath(_handler.PathCombine(target, file.Name));
                if (fileExistsFeature != null && await fileExistsFeature.IsRemoteFileExists(context, targetFilePath, cancellationToken))
                {
                    if (copyFolderExistsOption != CopyFolderExistsOption.Overwrite)
                        continue;
                    await RequireFeature<ICanDeleteFileAsync>().DeleteFileAsync(context, targetFilePath, cancellationToken);
                }
                await copyFeature.CopyFileAsync(context, file.Path, target, cancellationToken);
            }
        }
    }
}
