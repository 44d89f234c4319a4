using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileTransfer.Capabilities;
using Morph.DataDrivers.FileTransfer.Extensions;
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
/// Base client over one storage handler: each operation uses the handler's feature when it resolves
/// one, else a per-file fallback or NotSupportedException. Derived classes may replace the
/// single-stream upload path.
/// </summary>
public abstract partial class FileTransferClient : IDisposable
{
    /// <summary>
    /// Set once in the constructor and never null afterwards, so members use it without checks.
    /// </summary>
    protected readonly FileTransferHandlerBase _handler;

    public FileTransferClient(FileTransferHandlerBase handler)
    {
        _handler = handler ?? throw new ArgumentNullException(nameof(handler));
    }

    /// <summary>
    /// Downloads many files into local folders.
    /// </summary>
    /// <param name="commandContext"></param>
    /// <param name="serverFilesPath"></param>
    /// <param name="localFolderPath"></param>
    /// <param name="serverFileExistsOption"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task DownloadManyFilesAsync(FileTransferCommandContextBase commandContext, string serverFilesPath, string localFolderPath, FileExistsOption serverFileExistsOption, CancellationToken cancellationToken)
    {
        // When the handler downloads many files itself, serverFileExistsOption is not passed on;
        // only the fallback below receives it.
        if (_handler.TryResolveFeature<ICanDownloadManyFilesAsync>(out var svc))
        {
            var context = FileTransferHandlerContext.BuildFromCommandContext(commandContext, _handler);
            await svc.DownloadManyFilesAsync(context, serverFilesPath, localFolderPath, cancellationToken);
        }
        else
        {
            // The fallback splits serverFilesPath into the remote folder and the name pattern of its
            // last segment, lists the folder's files through the handler and downloads each match
            // into localFolderPath; subfolders are never included.
            var (remoteFolderPath, searchPattern) = NixBasedPathUtil.SplitPath(serverFilesPath);
            var files = FilesFilterUtil.FilterFilesList((await ListFilesAsync(commandContext, remoteFolderPath, cancellationToken)).Files, file => file.Name, InputFileSearchMode.WildCard, searchPattern, false).Select(file => file.Path).ToArray();

            foreach (var sourceFile in files)
            {
                // Every file is written into the local folder under its remote name.
                var targetFolder = localFolderPath;

                try
                {
                    // A fresh context is built per file so that no state carries over from one
                    // file to the next.
                    var context = FileTransferHandlerContext.BuildFromCommandContext(commandContext, _handler);
                    await DownloadFileCoreAsync(context, sourceFile, targetFolder, serverFileExistsOption, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new FileManagerException($"Failed to download file at path: '{sourceFile}' from the cloud to the '{targetFolder}' folder location", ex);
                }
            }
        }
    }

    /// <summary>
    /// Downloads a remote file into a local folder.
    /// </summary>
    /// <param name="commandContext"></param>
    /// <param name="serverFilePath"></param>
    /// <param name="localFolderPath"></param>
    /// <param name="serverFileExistsOption"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task DownloadFileAsync(FileTransferCommandContextBase commandContext, string serverFilePath, string localFolderPath, FileExistsOption serverFileExistsOption, CancellationToken cancellationToken)
    {
        // As with the many-file path, the handler's own download does not get
        // serverFileExistsOption.
        if (_handler.TryResolveFeature<ICanDownloadFileAsync>(out var svc))
        {
            var context = FileTransferHandlerContext.BuildFromCommandContext(commandContext, _handler);
            await svc.DownloadFileAsync(context, serverFilePath, localFolderPath, cancellationToken);
        }
        else
        {
            var context = FileTransferHandlerContext.BuildFromCommandContext(commandContext, _handler);
            // The fallback opens the target with FileMode.Create, so an existing local file is
            // overwritten whatever option is given.
            await DownloadFileCoreAsync(context, serverFilePath, localFolderPath, serverFileExistsOption, cancellationToken);
        }
    }

    /// <summary>
    /// Implement this to add stream download capability.
    /// </summary>
    /// <param name="commandContext"></param>
    /// <param name="serverFilePath"></param>
    /// <param name="targetStream"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    public async Task<Tuple<string, long?>> StreamFileAsync(FileTransferCommandContextBase commandContext, string serverFilePath, Stream targetStream, CancellationToken token)
    {
        // Returns whatever the handler reports for the streamed file; without the feature this
        // always throws, and every fallback download depends on it.
        if (_handler.TryResolveFeature<ICanDownloadFileStreamAsync>(out var svc))
        {
            var context = FileTransferHandlerContext.BuildFromCommandContext(commandContext, _handler);
            return await svc.DownloadFileStreamAsync(context, serverFilePath, targetStream, token);
        }
        else
        {
            throw new NotSupportedException($"Streaming of remote file ({serverFilePath}) is not supported");
        }
    }

    /// <summary>
    /// Fallback for one file: the remote name is kept and the local folder is created when missing,
    /// then the remote content is streamed into a new local file.
    /// </summary>
    private async Task DownloadFileCoreAsync(FileTransferHandlerContext context, string serverFile, string localFolder, FileExistsOption serverFileExistsOption, CancellationToken cancellationToken)
    {
        // The path is assumed to end in a file name; the null-forgiving operator only silences the
        // compiler and a null path is not guarded.
        var serverFileName = Path.GetFileName(serverFile)!;

        var isLocalFolderExist = Directory.Exists(localFolder);
        if (!isLocalFolderExist)
        {
            // CreateDirectory also makes any missing parent folders, so a nested target path
            // works.
            Directory.CreateDirectory(localFolder);
        }

        // FileShare.None locks the file while it is written. The last argument turns on
        // asynchronous I/O for the awaited calls below.
        using var fileStream = new FileStream(Path.Combine(localFolder, serverFileName), FileMode.Create,
            FileAccess.Write, FileShare.None, Constants.MaximumBufferSizeBytesUpload, true);

        // The result is not used; only the bytes written into fileStream matter.
        var sevrerFileData = await StreamFileAsync(context.CommandContext, serverFile, fileStream, cancellationToken);

        // Flushing before the using block ends lets a failed write surface here as an exception,
        // under the caller's cancellation token.
        await fileStream.FlushAsync(cancellationToken);
    }

    /// <summary>
    ///     Uploads a file to the cloud <i>through temporary file</i> in case the target file server supports it.<br />
    ///     <b>AWS S3:</b> Upload file via a temporary file. When the upload is done, the temporary file will be renamed to the
    ///     original file name.<br />
    /// </summary>
    /// <param name="commandContext"></param>
    /// <param name="sourceFilePath">Local file system file path to upload</param>
    /// <param name="destinationServerFolderPath"></param>
    /// <param name="fileExistsOption"></param>
    /// <param name="dontUseTempFile">
    ///     Do not upload files through a temporary file. This is usefull when uploading a list of
    ///     files with retries, so that it does not end up in some wald temp state.
    /// </param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task UploadFileAsync(FileTransferCommandContextBase commandContext, string sourceFilePath, string destinationServerFolderPath, FileExistsOption fileExistsOption, bool dontUseTempFile, CancellationToken cancellationToken)
    {
        // dontUseTempFile only reaches the handler on this path.
        if (_handler.TryResolveFeature<ICanUploadFileAsync>(out var svc))
        {
            var context = FileTransferHandlerContext.BuildFromCommandContext(commandContext, _handler);
            await svc.UploadFileAsync(context, sourceFilePath, destinationServerFolderPath, fileExistsOption, dontUseTempFile, cancellationToken);
        }

        else
        {
            // The fallback drops dontUseTempFile; the stream upload it calls always passes false
            // for it.
            var context = FileTransferHandlerContext.BuildFromCommandContext(commandContext, _handler);
            await TryUploadFileAsync(
                context,
                sourceFilePath,
                destinationServerFolderPath,
                fileExistsOption,
                cancellationToken);
        }
    }

    /// <summary>
    /// Uploads a file to the cloud usign native API capability of the file system (ICanUploadFileStreamAsync)
    /// </summary>
    /// <param name="sourceStream">Stream to upload as a file.</param>
    /// <param name="sourceFileName">The name of the file on the server side.</param>
    public async Task UploadFileStreamAsync(FileTransferCommandContextBase commandContext, Stream sourceStream, string sourceFileName, string destinationServerFolderPath, FileExistsOption fileExistsOption, bool dontUseTempFile, CancellationToken cancellationToken)
    {
        // This always goes through the overridable stream upload, so a derived class decides how a
        // raw stream is sent.
        var context = FileTransferHandlerContext.BuildFromCommandContext(commandContext, _handler);
        await InternalUploadSingleFileStreamAsync(context, sourceStream, sourceFileName, destinationServerFolderPath, fileExistsOption, dontUseTempFile, cancellationToken);
    }

    /// <summary>
    /// filesMask follows Directory.GetFiles patterns, for example "*.mp3". Only top-level files are
    /// returned in both branches.
    /// </summary>
    private string[] GetLocalFiles(string folder, string filesMask)
    {
        if (!string.IsNullOrWhiteSpace(filesMask))
        {
            return Directory.GetFiles(folder, filesMask, SearchOption.TopDirectoryOnly);
        }

        return Directory.GetFiles(folder);
    }

    /// <summary>
    /// Upload many files from the local machine cloud server.
    /// Calls UploadFileAsync respectively.
    /// Subfolders will be ignored.
    /// </summary>
    /// <param name="commandContext"></param>
    /// <param name="folder"></param>
    /// <param name="filesMask"></param>
    /// <param name="destinationServerFolderPath"></param>
    /// <param name="fileExistsOption"></param>
    /// <param name="dontUseTempFiles"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task UploadManyFilesAsync(FileTransferCommandContextBase commandContext, string folder, string filesMask, string destinationServerFolderPath, FileExistsOption fileExistsOption, bool dontUseTempFiles, CancellationToken cancellationToken)
    {
        // The file list is read once at the start; files added later are not uploaded.
        var files = this.GetLocalFiles(folder, filesMask);

        // Wraps one upload so a failure reports the local file and folder; it rethrows, so the
        // first failure stops the rest.
        async Task UploadSingleFileAsync(string file)
        {
            var fileInfo = new FileInfo(file);
            try
            {
                await this.UploadFileAsync(commandContext, fileInfo.FullName, destinationServerFolderPath, fileExistsOption, dontUseTempFiles, cancellationToken);
            }
            catch (Exception ex)
            {
                var downloadDir = Directory.GetParent(fileInfo.FullName)!.FullName;
                throw new FileManagerException($"Failed to upload file at path: '{fileInfo.FullName}' from the '{downloadDir}' folder location to the cloud at '{destinationServerFolderPath}'", ex);
            }
        }
        // Files go one at a time, in the order Directory.GetFiles returns them.
        foreach (var sourceFile in files)
        {
            await UploadSingleFileAsync(sourceFile);
        }
    }

    /// <summary>
    /// Local-file fallback for UploadFileAsync; it either returns true or throws, never false.
    /// </summary>
    private async Task<bool> TryUploadFileAsync(FileTransferHandlerContext context, string sourceFile, string destinationServerFolderPath, FileExistsOption fileExistsOption, CancellationToken token)
    {
        var sourceFileName = Path.GetFileName(sourceFile);

        // Path.Combine with a single argument returns the path unchanged. FileShare.None keeps the
        // file from changing during the upload.
        using var fileStream = new FileStream(Path.Combine(sourceFile), FileMode.Open, FileAccess.Read, FileShare.None, Constants.MaximumBufferSizeBytesUpload, true);

        // Always passes false as dontUseTempFile, whatever the original caller asked for.
        await UploadFileStreamAsync(context.CommandContext, fileStream, sourceFileName, destinationServerFolderPath, fileExistsOption, false, token);

        await fileStream.FlushAsync(token);

        return true;
    }

    /// <summary>
    /// Same as the fallback above, except the caller chooses the temp-file flag.
    /// </summary>
    private async Task UploadFileCoreAsync(FileTransferHandlerContext context, string localFilePath, string destinationServerFolderPath, FileExistsOption fileExistsOption, bool forceDirectUpload, CancellationToken cancellationToken)
    {
        var sourceFileName = Path.GetFileName(localFilePath);

        using var fileStream = new FileStream(localFilePath, FileMode.Open, FileAccess.Read, FileShare.None, Constants.MaximumBufferSizeBytesUpload, true);

        await InternalUploadSingleFileStreamAsync(context, fileStream, sourceFileName, destinationServerFolderPath, fileExistsOption, forceDirectUpload, cancellationToken);
    }

    /// <summary>
    /// The upload status is checked here: any value other than UploadSuccess throws, and a handler
    /// without stream upload gets NotSupportedException.
    /// </summary>
    protected virtual async Task InternalUploadSingleFileStreamAsync(FileTransferHandlerContext context, Stream sourceStream, string sourceFileName, string destinationServerFolderPath, FileExistsOption fileExistsOption, bool dontUseTempFile, CancellationToken cancellationToken)
    {
        if (_handler.TryResolveFeature<ICanUploadFileStreamAsync>(out var svc))
        {
            var uploadResult = await svc.UploadFileStreamAsync(context, sourceStream, sourceFileName, destinationServerFolderPath, fileExistsOption, dontUseTempFile, cancellationToken);

            if (uploadResult.fileUploadStatus == UploadStatus.UploadSuccess)
            {
                return;
            }
            else
            {
                throw new FileManagerException($"Failed to upload file {sourceFileName} to {destinationServerFolderPath}. Upload status was: '{uploadResult.fileUploadStatus}'.");
            }
        }
        else
        {
            throw new NotSupportedException($"The file server should implemenet {nameof(ICanUploadFileStreamAsync)} to be able to handle 'Upload File' actions!");
        }
    }

    /// <summary>
    /// Deletes many files from the storage.
    /// </summary>
    public async Task<string[]> DeleteManyFilesAsync(FileTransferCommandContextBase commandContext, string serverFilesPath, FileNotFoundOption fileNotFoundOption, CancellationToken cancellationToken)
    {
        // Returns whatever array of paths the handler reports.
        if (this._handler.TryResolveFeature<ICanDeleteManyFilesAsync>(out var serviceResolved))
        {
            var context = FileTransferHandlerContext.BuildFromCommandContext(commandContext, _handler);
            return await serviceResolved.DeleteManyFilesAsync(context, serverFilesPath, fileNotFoundOption, cancellationToken);
        }
        else
        {
            throw new NotSupportedException($"Then handlers should implement '{nameof(ICanDeleteManyFilesAsync)}'!");
        }
    }

    public async Task DeleteFileAsync(FileTransferCommandContextBase commandContext, string serverFilePath, FileNotFoundOption fileNotFoundOption, CancellationToken cancellationToken)
    {
        var context = FileTransferHandlerContext.BuildFromCommandContext(commandContext, _handler);
        await DeleteFileCoreAsync(context, serverFilePath, fileNotFoundOption, cancellationToken);
    }

    private async Task DeleteFileCoreAsync(FileTransferHandlerContext context, string serverFilePath, FileNotFoundOption fileNotFoundOption, CancellationToken cancellationToken)
    {
        if (this._handler.TryResolveFeature<ICanDeleteFileAsync>(out var svc))
        {
            // The handler's result is not read; fileNotFoundOption decides how a missing file is
            // handled.
            var result = await svc.DeleteFileAsync(context, serverFilePath, fileNotFoundOption, cancellationToken);
        }
        else
        {
            throw new NotSupportedException($"The file server should implemenet {nameof(ICanDeleteFileAsync)} to be able to handle 'Delete File' actions!");
        }
    }

    /// <summary>
    /// Retrieves the list of files found in this directory (folder), optionally including its sub directories (sub folders).
    /// </summary>
    /// <param name="context"></param>
    /// <param name="path">The absolute (full) path to the folder to list.</param>
    /// <returns></returns>
    public async Task<ListCloudFilesResult> ListFilesAsync(FileTransferCommandContextBase context, string path, CancellationToken cancellationToken, bool listRecursively = false)
    {
        var commandContext = FileTransferHandlerContext.BuildFromCommandContext(context, _handler);
        return await ListEntitiesCoreAsync(commandContext, BrowseEntityTypes.Files, path, cancellationToken, listRecursively);
    }

    /// <summary>
    /// recusivley get list of all files and folders from a folder
    /// </summary>
    /// <returns></returns>
    public async Task<ListCloudFilesResult> ListFilesAndFoldersAsync(FileTransferCommandContextBase context, string path, CancellationToken cancellation)
    {
        var commandContext = FileTransferHandlerContext.BuildFromCommandContext(context, _handler);
        return await ListEntitiesCoreAsync(commandContext, BrowseEntityTypes.All, path, cancellation, true);
    }

    /// <summary>
    /// Common point for all list calls; the entity type and recursion flag go to the handler
    /// unchanged.
    /// </summary>
    private async Task<ListCloudFilesResult> ListEntitiesCoreAsync(FileTransferHandlerContext context, BrowseEntityTypes entityType, string path, CancellationToken cancellationToken, bool listRecurrsively)
    {
        if (this._handler.TryResolveFeature<ICanListFilesAsync>(out var serviceResolved))
        {
            var result = await serviceResolved.ListFilesAsync(context, entityType, path, cancellationToken, listRecurrsively);
            return result;
        }
        else
        {
            throw new NotSupportedException($"The file server should implemenet {nameof(ICanListFilesAsync)} to be able to handle 'List Files' actions!");
        }
    }

    /// <summary>
    /// A failure count above zero turns into an exception, so a partly downloaded folder is
    /// reported, not silently accepted.
    /// </summary>
    public async Task DownloadFolderNativeAsync(FileTransferCommandContextBase commandContext, string localFolder, string remoteFolderPath, CancellationToken cancellationToken)
    {
        if (_handler.TryResolveFeature<ICanDownloadFolderAsync>(out var svc))
        {
            var context = FileTransferHandlerContext.BuildFromCommandContext(commandContext, _handler);
            var downloadResult = await svc.DownloadFolderAsync(context, localFolder, remoteFolderPath, cancellationToken);
            if (downloadResult.numberOfFailedFilesUpload > 0)
            {
                throw new FileManagerException($"Failed to download files from {remoteFolderPath} to {localFolder}");
            }
        }
        else
        {
            throw new NotSupportedException($"The file server should implemenet {nameof(ICanDownloadFolderAsync)} to be able to handle 'Download Folder' action!");
        }
    }

    /// <summary>
    /// Downloads content of a folder (nested files won't be copied).
    /// </summary>
    public async Task DownloadFolderAsync(FileTransferCommandContextBase commandContext, string localFolder, string remoteFolderPath, DownloadFolderExistsOption downloadFolderExistsOption, CancellationToken cancellationToken)
    {
        // As in the native call, a failure count above zero in the handler's result turns into an
        // exception.
        if (_handler.TryResolveFeature<ICanDownloadFolderAsync>(out var svc))
        {
            var context = FileTransferHandlerContext.BuildFromCommandContext(commandContext, _handler);
            var downloadResult = await svc.DownloadFolderAsync(context, localFolder, remoteFolderPath, cancellationToken);
            if (downloadResult.numberOfFailedFilesUpload > 0)
            {
                throw new FileManagerException($"Failed to download files from {remoteFolderPath} to {localFolder}");
            }
        }
        else
        {
            // Reached only when the handler lacks the folder feature.
            switch (downloadFolderExistsOption)
            {
                // Only this option goes on to the next step.
                case DownloadFolderExistsOption.ContinueWithExistingFolder:
                    {
                        break;
                    }
                case DownloadFolderExistsOption.CreateNewFolders:
                    {
                        throw new NotSupportedException(downloadFolderExistsOption.ToString());
                    }
                default:
                    {
                        throw new NotSupportedException(downloadFolderExistsOption.ToString());
                    }
            }

            // This calls the native method, which needs the same missing feature, so it always
            // ends in NotSupportedException.
            await this.DownloadFolderNativeAsync(commandContext, localFolder, remoteFolderPath, cancellationToken);
        }
    }

    /// <summary>
    /// Upload a folder from the local machine to the remote storage
    /// </summary>
    /// <param name="commandContext"></param>
    /// <param name="localFolder">folder path on you local machine that you want to upload. E.g. c:/home</param>
    /// <param name="includeSubFolders"></param>
    /// <param name="filesMask">Files mask like: *.mp3</param>
    /// <param name="destinationRemoteFolderPath">Destination remote folder path. E.g: "home/test/pictures"</param>
    /// <param name="cancellationToken"></param>
    public async Task UploadFolderNativeAsync(FileTransferCommandContextBase commandContext, string localFolder, bool includeSubFolders, string filesMask, string destinationRemoteFolderPath, CancellationToken cancellationToken)
    {
        if (_handler.TryResolveFeature<ICanUploadFolderAsync>(out var svc))
        {
            var context = FileTransferHandlerContext.BuildFromCommandContext(commandContext, _handler);

            await svc.UploadFolderAsync(context, localFolder, includeSubFolders, filesMask, destinationRemoteFolderPath, cancellationToken);
        }
        else
        {
            throw new NotSupportedException($"The file server should implemenet '{nameof(ICanUploadFolderAsync)}' to be able to handle 'Upload Folder' actions!");
        }
    }

    public async Task UploadFolderAsync(FileTransferCommandContextBase commandContext, string localFolder, string destinationRemoteFolderPath, UploadFolderExistsOption uploadFolderExistsOption, CancellationToken cancellationToken)
    {
        if (_handler.TryResolveFeature<ICanUploadFolderAsync>(out var svc))
        {
            var context = FileTransferHandlerContext.BuildFromCommandContext(commandContext, _handler);

            // Always uploads without subfolders and with the "*" mask; uploadFolderExistsOption is
            // never used.
            await svc.UploadFolderAsync(context, localFolder, false, "*", destinationRemoteFolderPath, cancellationToken);
        }
        else
        {
            // This calls the native method, which needs the same missing feature, so it always
            // ends in NotSupportedException.
            await UploadFolderNativeAsync(commandContext, localFolder, false, "*", destinationRemoteFolderPath, cancellationToken);
        }
    }

    /// <summary>
    /// Every file goes to the same remote folder, so files with the same name from different local
    /// folders overwrite each other.
    /// </summary>
    public async Task UploadListOfFilesAsync(FileTransferCommandContextBase commandContext, IEnumerable<string> localFiles, string remoteFolderPath, bool dontUseTempFiles, CancellationToken cancellationToken)
    {
        // An empty list returns at once. A null list throws, because Any is called on it.
        if (!localFiles.Any()) return;

        // Grouping by local folder only shapes the error message; files are still uploaded one at
        // a time.
        var localFoldersGrouped = localFiles.GroupBy(file => Path.GetDirectoryName(file));

        foreach (var localFolder in localFoldersGrouped)
        {
            try
            {
                foreach (var localFile in localFolder)
                {
                    await UploadFileAsync(commandContext, localFile, remoteFolderPath, FileExistsOption.Overwrite, dontUseTempFiles, cancellationToken);
                }
            }
            catch (Exception ex)
            {
                // The message names the first file of the group, not necessarily the one that
                // failed; the inner exception holds the real cause.
                throw new FileManagerException($"Failed to upload file at path: '{localFolder.First()}' from the '{localFolder.Key}' folder location to the cloud at '{remoteFolderPath}'", ex);

            }
        }
    }

    /// <summary>
    /// Downloads sequentially files from a list to a single folder.
    /// </summary>
    public async Task DownloadListOfFilesAsync(FileTransferCommandContextBase commandContext, IEnumerable<string> remoteFiles, string localFolderPath, CancellationToken cancellationToken)
    {
        // Downloads stop at the first failure; files already downloaded stay in place.
        foreach (var remoteFile in remoteFiles)
        {
            try
            {
                // Always passes Overwrite; a handler with its own download ignores the option
                // anyway.
                await DownloadFileAsync(commandContext, remoteFile, localFolderPath, FileExistsOption.Overwrite, cancellationToken);
            }
            catch (Exception ex)
            {
                throw new FileManagerException($"Failed to download file at path: '{remoteFile}' from the cloud to the '{localFolderPath}' folder location", ex);
            }
        }
    }

    /// <summary>
    ///  Deletes the files named in a list, one by one.
    /// </summary>
    /// <param name="remoteFiles">Paths of the files to be deleted</param>
    public async Task DeleteListOfFiles(FileTransferCommandContextBase commandContext, IEnumerable<string> remoteFiles, FileNotFoundOption fileNotFoundOption, CancellationToken cancellationToken)
    {
        // Deletes in list order and stops at the first failure; files already deleted stay
        // deleted.
        foreach (var file in remoteFiles)
        {
            try
            {
                await this.DeleteFileAsync(commandContext, file, fileNotFoundOption, cancellationToken);
            }
            catch (Exception ex)
            {
                throw new FileManagerException($"Failed to delete the list of files {file} to the cloud!", ex);
            }
        }
    }

    /// <summary>
    /// Same as "move"
    /// </summary>
    public async Task RenameFileAsync(FileTransferCommandContextBase commandContext, string sourceFilePath, string targetFilePath, FileNotFoundOption fileNotFoundOption, FileExistsOption fileExistsOption, CancellationToken cancellationToken)
    {
        // There is no copy-and-delete fallback; without the handler's feature this always throws.
        if (this._handler.TryResolveFeature<ICanRenameFileAsync>(out var svc))
        {
            var context = FileTransferHandlerContext.BuildFromCommandContext(commandContext, _handler);
            await svc.RenameFileAsync(context, sourceFilePath, targetFilePath, fileNotFoundOption, fileExistsOption, cancellationToken);
        }
        else
        {
            throw new NotSupportedException($@"Being able to rename a file, is not supported!");
        }
    }

    #region File related operations

    /// <summary>
    /// Checks whether a file exists in the remote storage.
    /// Returns null when the file server can't check it.
    /// </summary>
    /// <param name="commandContext"></param>
    /// <param name="remoteFilename"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    public async Task<bool?> FileExistsAsync(FileTransferCommandContextBase commandContext, string remoteFilename, CancellationToken token)
    {
        if (_handler.TryResolveFeature<ICanCheckIsRemoteFileExists>(out var svc))
        {
            var context = FileTransferHandlerContext.BuildFromCommandContext(commandContext, _handler);
            // Joined with the local platform separator ('\' on Windows, '/' elsewhere), not a
            // remote one; the handler must accept it.
            var remoteFolder = _handler.GetRootPath() + Path.DirectorySeparatorChar + remoteFilename;
            return await svc.FileExistsAsync(context, remoteFolder, token);
        }
        else
        {
            // Null means "could not check", not "missing"; callers must handle all three values.
            return null;
        }
    }

    /// <summary>
    /// Checks if a file with the specified name exists in the specified remote folder.
    /// </summary>
    /// <param name="commandContext"></param>
    /// <param name="destinationFolder">Remote folder path</param>
    /// <param name="fileNameInFolder">File name as in the remote folder</param>
    /// <param name="token"></param>
    public async Task<bool?> FileExistsAsync(FileTransferCommandContextBase commandContext, string destinationFolder, string fileNameInFolder, CancellationToken token)
    {
        if (_handler.TryResolveFeature<ICanCheckIsRemoteFileExists>(out var svc))
        {
            var context = FileTransferHandlerContext.BuildFromCommandContext(commandContext, _handler);

            // destinationFolder is used as given, without the root path, unlike the
            // single-argument overload.
            var remoteFolder = destinationFolder + Path.DirectorySeparatorChar + fileNameInFolder;

            return await svc.FileExistsAsync(context, remoteFolder, token);
        }
        else
        {
            return null;
        }
    }

    #endregion

    /// <summary>
    /// Prepares a file path properly based on file the systems spec a implemented ~by the handler.
    /// </summary>
    /// <returns></returns>
    public string PrepareRemoteFilePath(string path)
    {
        return _handler.PrepareRemoteFilePath(path);
    }

    public void Dispose()
    {
        // The cast to object makes the check run against the runtime type, so a handler subclass
        // that adds IDisposable is still disposed.
        if ((object)_handler is IDisposable disposable)
        {
            disposable.Dispose();
        }
    }

    /// <summary>
    /// Gets the list of folders found in a folder.
    /// </summary>
    public async Task<ListCloudFilesResult> ListFoldersAsync(FileTransferCommandContextBase context, string path, CancellationToken cancellationToken)
    {
        var commandContext = FileTransferHandlerContext.BuildFromCommandContext(context, _handler);
        // Lists folders in the given folder only, never recursively.
        return await ListEntitiesCoreAsync(commandContext, BrowseEntityTypes.Folders, path, cancellationToken, false);
    }

    public async Task DeleteFolderAsync(FileTransferCommandContextBase commandContext, string remoteFolderPath, FolderNotFoundOption notFoundOption, CancellationToken cancellationToken)
    {
        if (_handler.TryResolveFeature<ICanDeleteFolder>(out var svc))
        {
            var context = FileTransferHandlerContext.BuildFromCommandContext(commandContext, _handler);
            await svc.DeleteFolderAsync(context, remoteFolderPath, notFoundOption, cancellationToken);
        }
        else
        {
            throw new NotSupportedException($"The file server should implemenet {nameof(ICanDeleteFolder)} to be able to handle 'Delete Folder' actions!");
        }
    }
}
