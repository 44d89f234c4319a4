using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileTransfer.Exceptions;
using Morph.DataDrivers.FileTransfer.Handlers;
using Morph.DataDrivers.FileTransfer.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.FileTransfer.Service;

/// <summary>
/// Members the adapters and command drivers call in the forms they use, over the session-based
/// handler.
/// </summary>
public abstract partial class FileTransferClient : IDisposable
{
    /// <summary>
    /// Streams one remote file into the target stream; Item1 is the name the handler reports,
    /// Item2 the byte count when known.
    /// </summary>
    public Task<Tuple<string, long?>> StreamFileAsync(FileTransferCommandContextBase commandContext, string serverFilePath, Stream targetStream, CancellationToken token)
    {
        return DownloadStreamAsync(commandContext, serverFilePath, targetStream, token);
    }

    /// <summary>
    /// Downloads one remote file, or every file matching a wildcard in the last path segment,
    /// into the local folder.
    /// </summary>
    public Task DownloadManyFilesAsync(FileTransferCommandContextBase commandContext, string serverFilesPath, string localFolderPath, FileExistsOption serverFileExistsOption, CancellationToken cancellationToken)
    {
        return DownloadFilesAsync(commandContext, serverFilesPath, localFolderPath, serverFileExistsOption, cancellationToken);
    }

    /// <summary>
    /// Uploads one local file into the remote folder; dontUseTempFile skips the temp-file route a
    /// handler may prefer. The post-upload routine runs after a successful upload.
    /// </summary>
    public async Task UploadFileAsync(FileTransferCommandContextBase commandContext, string sourceFilePath, string destinationServerFolderPath, FileExistsOption fileExistsOption, bool dontUseTempFile, CancellationToken cancellationToken)
    {
        if (commandContext == null)
            throw new ArgumentNullException(nameof(commandContext));
        if (destinationServerFolderPath == null)
            throw new ArgumentNullException(nameof(destinationServerFolderPath));

        var remoteFolderPath = _handler.PrepareRemoteFolderPath(destinationServerFolderPath);
        FileSystemUtil.CheckFile(sourceFilePath, true);

        var session = await _handler.GetOrOpenSession(commandContext, cancellationToken);
        var context = new FileTransferHandlerContext(session, commandContext);

        await UploadFileCoreAsync(context, sourceFilePath, remoteFolderPath, fileExistsOption, dontUseTempFile, cancellationToken);

        if (_handler.TryResolveFeature(out IShouldDoPostUploadRoutineAsync postUploadRoutine))
            await postUploadRoutine.DoPostUploadRoutine(context, cancellationToken);
    }

    /// <summary>
    /// Uploads the top-level files of a local folder that match the mask (all files when blank),
    /// one at a time; the first failure stops the rest.
    /// </summary>
    public async Task UploadManyFilesAsync(FileTransferCommandContextBase commandContext, string folder, string filesMask, string destinationServerFolderPath, FileExistsOption fileExistsOption, bool dontUseTempFiles, CancellationToken cancellationToken)
    {
        foreach (var file in GetLocalFiles(folder, filesMask))
        {
            cancellationToken.ThrowIfCancellationRequested();
            await UploadFileAsync(commandContext, file, destinationServerFolderPath, fileExistsOption, dontUseTempFiles, cancellationToken);
        }
    }

    /// <summary>
    /// Uploads the listed local files one by one into one remote folder (a later file of the same
    /// name replaces an earlier one); the first failure stops the rest.
    /// </summary>
    public async Task UploadListOfFilesAsync(FileTransferCommandContextBase commandContext, IEnumerable<string> localFiles, string remoteFolderPath, bool dontUseTempFiles, CancellationToken cancellationToken)
    {
        foreach (var localFile in localFiles)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                await UploadFileAsync(commandContext, localFile, remoteFolderPath, FileExistsOption.Overwrite, dontUseTempFiles, cancellationToken);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                throw new FileTransferException($"Failed to upload file at path: '{localFile}' to the cloud at '{remoteFolderPath}'", ex);
            }
        }
    }

    /// <summary>
    /// Deletes the listed remote files, the option deciding what a missing file does (the
    /// argument order the drivers give).
    /// </summary>
    public Task DeleteListOfFiles(FileTransferCommandContextBase commandContext, IEnumerable<string> remoteFiles, FileNotFoundOption fileNotFoundOption, CancellationToken cancellationToken)
    {
        return DeleteListOfFiles(commandContext, remoteFiles, cancellationToken, fileNotFoundOption);
    }

    /// <summary>
    /// Downloads the listed remote files one by one into one local folder, replacing local files of
    /// the same name; the first failure stops the rest.
    /// </summary>
    public async Task DownloadListOfFilesAsync(FileTransferCommandContextBase commandContext, IEnumerable<string> remoteFiles, string localFolderPath, CancellationToken cancellationToken)
    {
        foreach (var remoteFile in remoteFiles)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                await DownloadFileAsync(commandContext, remoteFile, localFolderPath, FileExistsOption.Overwrite, cancellationToken);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                throw new FileTransferException($"Failed to download file at path: '{remoteFile}' from the cloud to the '{localFolderPath}' folder location", ex);
            }
        }
    }

    /// <summary>
    /// Uploads the content of a stream as a file named sourceFileName into the remote folder.
    /// </summary>
    public async Task UploadFileStreamAsync(FileTransferCommandContextBase commandContext, Stream sourceStream, string sourceFileName, string destinationServerFolderPath, FileExistsOption fileExistsOption, bool dontUseTempFile, CancellationToken cancellationToken)
    {
        var remoteFolderPath = _handler.PrepareRemoteFolderPath(destinationServerFolderPath);
        var session = await _handler.GetOrOpenSession(commandContext, cancellationToken);
        var context = new FileTransferHandlerContext(session, commandContext);
        await UploadFileStreamAsync(context, sourceStream, sourceFileName, remoteFolderPath, fileExistsOption, dontUseTempFile, cancellationToken);
    }

    /// <summary>
    /// Uploads a local folder with its subfolders into the remote folder, under its local name.
    /// An existing remote folder fails under Fail; otherwise files are merged into it, existing
    /// ones replaced under Overwrite and kept under CopyMissingFiles.
    /// </summary>
    public async Task UploadFolderAsync(FileTransferCommandContextBase commandContext, string localFolder, string destinationRemoteFolderPath, UploadFolderExistsOption uploadFolderExistsOption, CancellationToken cancellationToken)
    {
        FileSystemUtil.CheckFolder(localFolder, false);
        var session = await _handler.GetOrOpenSession(commandContext, cancellationToken);
        var context = new FileTransferHandlerContext(session, commandContext);

        var remoteRoot = _handler.PrepareRemoteFolderPath(_handler.PathCombine(_handler.PrepareRemoteFolderPath(destinationRemoteFolderPath),
            Path.GetFileName(localFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar))));

        if (uploadFolderExistsOption == UploadFolderExistsOption.Fail
            && _handler.TryResolveFeature<ICanCheckIsRemoteFolderExists>(out var existsFeature)
            && await existsFeature.IsRemoteFolderExists(context, remoteRoot, cancellationToken))
            throw new ServerFolderConflictException(remoteRoot, $"Cannot upload folder because there is an existing destination folder at path [{remoteRoot}].");

        var fileExistsOption = uploadFolderExistsOption switch
        {
            UploadFolderExistsOption.Overwrite => FileExistsOption.Overwrite,
            UploadFolderExistsOption.CopyMissingFiles => FileExistsOption.DoNothing,
            _ => FileExistsOption.HaltProjectExecution,
        };

        var folders = new Stack<(string local, string remote)>();
        folders.Push((localFolder, remoteRoot));
        while (folders.Count > 0)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var (local, remote) = folders.Pop();
            await CreateFolderAsync(context, remote, FailDoNothingOption.DoNothing, cancellationToken);
            foreach (var directory in Directory.GetDirectories(local))
                folders.Push((directory, _handler.PrepareRemoteFolderPath(_handler.PathCombine(remote, Path.GetFileName(directory)))));
            foreach (var file in Directory.GetFiles(local))
                await UploadFileCoreAsync(context, file, remote, fileExistsOption, false, cancellationToken);
        }
    }

    /// <summary>
    /// Deletes one remote file; a missing file fails or is ignored by the option.
    /// </summary>
    public Task DeleteFileAsync(FileTransferCommandContextBase commandContext, string serverFilePath, FileNotFoundOption fileNotFoundOption, CancellationToken cancellationToken)
    {
        return DeleteFileAsync(serverFilePath, fileNotFoundOption, commandContext, cancellationToken);
    }

    /// <summary>
    /// Deletes one remote file, or every file matching a wildcard in the last path segment. When a
    /// pattern matches nothing under HaltProjectExecution, the returned array holds a message.
    /// </summary>
    public async Task<string[]> DeleteManyFilesAsync(FileTransferCommandContextBase commandContext, string serverFilesPath, FileNotFoundOption fileNotFoundOption, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(serverFilesPath))
            throw new ArgumentException("Remote path cannot be null or empty.", nameof(serverFilesPath));

        var (folder, fileName) = NixBasedPathUtil.SplitPath(NixBasedPathUtil.PreparePath(serverFilesPath, false, true));
        if (!FilesFilterUtil.IsWildCard(fileName))
        {
            await DeleteFileAsync(serverFilesPath, fileNotFoundOption, commandContext, cancellationToken);
            return Array.Empty<string>();
        }

        var session = await _handler.GetOrOpenSession(commandContext, cancellationToken);
        var context = new FileTransferHandlerContext(session, commandContext);
        var listing = await ListEntitiesCoreAsync(context, BrowseEntityTypes.Files, _handler.PrepareRemoteFolderPath(folder), cancellationToken, false);
        var matches = FilesFilterUtil.FilterFilesList(listing.Files, f => f.Name, InputFileSearchMode.WildCard, fileName, false).ToArray();
        foreach (var file in matches)
            await DeleteFileCoreAsync(context, file.Path, FileNotFoundOption.None, cancellationToken);

        return matches.Length == 0 && fileNotFoundOption == FileNotFoundOption.HaltProjectExecution
            ? new[] { $"No file matches {serverFilesPath}" }
            : Array.Empty<string>();
    }

    /// <summary>
    /// Deletes a remote folder; a missing folder fails or is ignored by the option.
    /// </summary>
    public Task DeleteFolderAsync(FileTransferCommandContextBase commandContext, string remoteFolderPath, FolderNotFoundOption notFoundOption, CancellationToken cancellationToken)
    {
        return DeleteFolderAsync(commandContext, remoteFolderPath, cancellationToken, notFoundOption);
    }

    /// <summary>
    /// Renames (moves) a remote file to a new full path. When the handler can check existence, a
    /// missing source fails under HaltProjectExecution and is ignored under None; an existing
    /// target is replaced, kept or reported by the exists option.
    /// </summary>
    public async Task RenameFileAsync(FileTransferCommandContextBase commandContext, string sourceFilePath, string targetFilePath, FileNotFoundOption fileNotFoundOption, FileExistsOption fileExistsOption, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (string.IsNullOrWhiteSpace(sourceFilePath))
            throw new ArgumentException("Source file path cannot be null or empty.", nameof(sourceFilePath));
        if (string.IsNullOrWhiteSpace(targetFilePath))
            throw new ArgumentException("Target file path cannot be null or empty.", nameof(targetFilePath));

        sourceFilePath = _handler.PrepareRemoteFilePath(sourceFilePath);
        targetFilePath = _handler.PrepareRemoteFilePath(targetFilePath);
        var session = await _handler.GetOrOpenSession(commandContext, cancellationToken);
        var context = new FileTransferHandlerContext(session, commandContext);

        if (_handler.TryResolveFeature<ICanCheckIsRemoteFileExists>(out var existsFeature))
        {
            if (!await existsFeature.IsRemoteFileExists(context, sourceFilePath, cancellationToken))
            {
                if (fileNotFoundOption == FileNotFoundOption.HaltProjectExecution)
                    throw new ServerFileNotFoundException(sourceFilePath, $"Cannot rename remote file [{sourceFilePath}] because it does not exist.");
                return;
            }

            if (await existsFeature.IsRemoteFileExists(context, targetFilePath, cancellationToken))
            {
                switch (fileExistsOption)
                {
                    case FileExistsOption.DoNothing:
                        return;
                    case FileExistsOption.Overwrite:
                        await DeleteFileCoreAsync(context, targetFilePath, FileNotFoundOption.None, cancellationToken);
                        break;
                    default:
                        var (targetFolder, targetName) = NixBasedPathUtil.SplitPath(targetFilePath);
                        throw new ServerFileAlreadyExistsException(targetName, targetFolder);
                }
            }
        }

        await RequireFeature<ICanRenameFileAsync>().RenameFileAsync(context, sourceFilePath, targetFilePath, cancellationToken);
    }

    /// <summary>
    /// Lists the files of a remote folder, optionally with those of its subfolders.
    /// </summary>
    public async Task<ListCloudFilesResult> ListFilesAsync(FileTransferCommandContextBase commandContext, string remoteFolderPath, CancellationToken cancellationToken, bool listRecursively = false)
    {
        var session = await _handler.GetOrOpenSession(commandContext, cancellationToken);
        var context = new FileTransferHandlerContext(session, commandContext);
        return await ListEntitiesCoreAsync(context, BrowseEntityTypes.Files, _handler.PrepareRemoteFolderPath(remoteFolderPath), cancellationToken, listRecursively);
    }

    /// <summary>
    /// Lists the folders directly in a remote folder.
    /// </summary>
    public async Task<ListCloudFilesResult> ListFoldersAsync(FileTransferCommandContextBase commandContext, string remoteFolderPath, CancellationToken cancellationToken)
    {
        var session = await _handler.GetOrOpenSession(commandContext, cancellationToken);
        var context = new FileTransferHandlerContext(session, commandContext);
        return await ListEntitiesCoreAsync(context, BrowseEntityTypes.Folders, _handler.PrepareRemoteFolderPath(remoteFolderPath), cancellationToken, false);
    }
}
