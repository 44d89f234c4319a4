using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileTransfer.Exceptions;
using Morph.DataDrivers.FileTransfer.Handlers;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataDrivers.Util;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.FileTransfer.Service;

public abstract partial class FileTransferClient : IDisposable
{
    #region Methods: Public

    /// <summary>
    ///     General method for making rename/move of the folder between source and target CloudArchives.
    /// </summary>
    /// <param name="commandContext">Command context, encapsulates work with metadata and streams.</param>
    /// <param name="sourceFolderPath">Path to the source folder on the remote service.</param>
    /// <param name="targetFolderPath">Path to the target folder on the remote service.</param>
    /// <param name="sourceFolderNotFoundOption">Source folder not found option.</param>
    /// <param name="targetFolderAlreadyExistsOption">Target folder already exists option.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    public async Task RenameFolderAsync(FileTransferCommandContextBase commandContext, string sourceFolderPath, 
        string targetFolderPath, FolderNotFoundOption sourceFolderNotFoundOption, FolderConflictOption targetFolderAlreadyExistsOption, 
        CancellationToken cancellationToken)
    {
        if (commandContext == null)
            throw new ArgumentNullException(nameof(commandContext));

        // The source must name a real folder, so blank values are rejected; the target is only
        // null-checked, so an empty target is passed on to path preparation.
        if (string.IsNullOrWhiteSpace(sourceFolderPath))
            throw new ArgumentException($"{nameof(sourceFolderPath)} must be non-empty string.", nameof(sourceFolderPath));

        if (targetFolderPath == null)
            throw new ArgumentNullException(nameof(targetFolderPath));
        
        // Both paths are prepared before the session is opened, so a path the handler rejects
        // fails without a connection.
        sourceFolderPath = _handler.PrepareRemoteFolderPath(sourceFolderPath);
        targetFolderPath = _handler.PrepareRemoteFolderPath(targetFolderPath);
        
        // The session comes from the handler, which may reuse an open one for this command
        // context.
        FileTransferSession session = await _handler.GetOrOpenSession(commandContext, cancellationToken).ConfigureAwait(false);
        var context = new FileTransferHandlerContext(session, commandContext);

        await RenameFolderAsync(context, sourceFolderPath, targetFolderPath, sourceFolderNotFoundOption, 
            targetFolderAlreadyExistsOption, cancellationToken).ConfigureAwait(false);
    }
    
    /// <summary>
    ///     Copy folder in CloudArchive.
    /// </summary>
    /// <param name="commandContext">Command context, encapsulates work with metadata and streams.</param>
    /// <param name="sourceFolderPath">Path to the source folder on the remote service.</param>
    /// <param name="destinationPath">Path to the parent folder on the remote service for copy to.</param>
    /// <param name="copyFolderExistsOption">Copy folder exists option.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    public async Task CopyFolderAsync(FileTransferCommandContextBase commandContext, string sourceFolderPath, string destinationPath, 
        CopyFolderExistsOption copyFolderExistsOption, CancellationToken cancellationToken)
    {
        if (commandContext == null)
            throw new ArgumentNullException(nameof(commandContext));

        if (string.IsNullOrWhiteSpace(sourceFolderPath))
            throw new ArgumentException($"{nameof(sourceFolderPath)} must be non-empty string.", nameof(sourceFolderPath));

        if (destinationPath == null)
            throw new ArgumentNullException(nameof(destinationPath));

        // destinationPath is the parent folder that receives the copy, not the copy's own path.
        sourceFolderPath = _handler.PrepareRemoteFolderPath(sourceFolderPath);
        destinationPath = _handler.PrepareRemoteFolderPath(destinationPath);

        FileTransferSession session = await _handler.GetOrOpenSession(commandContext, cancellationToken).ConfigureAwait(false);
        var context = new FileTransferHandlerContext(session, commandContext);

        await CopyFolderAsync(context, sourceFolderPath, destinationPath, copyFolderExistsOption, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    ///     Creates a folder in the CloudArchive.
    /// </summary>
    /// <param name="commandContext">Command context, encapsulates work with metadata and streams.</param>
    /// <param name="targetFolderPath">Path to the target folder on the remote service.</param>
    /// <param name="targetFolderAlreadyExistsOption">Target folder already exists option.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    public async Task CreateFolderAsync(FileTransferCommandContextBase commandContext, string targetFolderPath, FailDoNothingOption targetFolderAlreadyExistsOption, 
        CancellationToken cancellationToken)
    {
        if (commandContext == null)
            throw new ArgumentNullException(nameof(commandContext));

        // An empty path is allowed through to preparation; only null is rejected.
        if (targetFolderPath == null)
            throw new ArgumentNullException(nameof(targetFolderPath));

        targetFolderPath = _handler.PrepareRemoteFolderPath(targetFolderPath);

        FileTransferSession session = await _handler.GetOrOpenSession(commandContext, cancellationToken).ConfigureAwait(false);
        var context = new FileTransferHandlerContext(session, commandContext);

        await CreateFolderAsync(context, targetFolderPath, targetFolderAlreadyExistsOption, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    ///     Uploads specified local file to the remote service directory.
    /// </summary>
    /// <param name="commandContext">CloudArchive's raw command context.</param>
    /// <param name="localFilePath">Local path to the file to be uploaded.</param>
    /// <param name="remoteFolderPath">Remote folder path.</param>
    /// <param name="fileExistsOption">What to do {Fail, Overwrite, Skip, Increment(filename) } if file already exists on the remote service.</param>
    /// <param name="preserveLastModifiedTime">Determines if last modified time of the local file should be preserved on the remote service.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    public async Task UploadFileToFolderAsync(
        FileTransferCommandContextBase commandContext, string localFilePath, string remoteFolderPath,
        FileExistsOption fileExistsOption, bool preserveLastModifiedTime, CancellationToken cancellationToken)
    {
        if (commandContext == null)
            throw new ArgumentNullException(nameof(commandContext));

        // A blank local path would otherwise reach the file check and later steps with no clear
        // argument name.
        if (string.IsNullOrWhiteSpace(localFilePath))
            throw new ArgumentException($"Local file path must not be null or empty.", nameof(localFilePath));

        if (remoteFolderPath == null)
            throw new ArgumentNullException(nameof(remoteFolderPath));

        remoteFolderPath = _handler.PrepareRemoteFolderPath(remoteFolderPath);

        // The local file is checked after the remote path is prepared but before a session is
        // opened, so a missing local file fails without a remote round trip.
        FileSystemUtil.CheckFile(localFilePath, true);

        FileTransferSession session = await _handler.GetOrOpenSession(commandContext, cancellationToken);
        var context = new FileTransferHandlerContext(session, commandContext);

        await UploadFileCoreAsync(
            context, localFilePath, remoteFolderPath,
            fileExistsOption, preserveLastModifiedTime,
            cancellationToken);

        // The routine runs only after the upload has finished without throwing; a failed upload
        // skips it.
        if (_handler.TryResolveFeature(out IShouldDoPostUploadRoutineAsync postUploadRoutine))
            await postUploadRoutine.DoPostUploadRoutine(context, cancellationToken);
    }

    /// <summary>
    ///     Uploads local file (or all local files matching the wildcard file name) from the local folder to the remote service directory.
    /// </summary>
    /// <param name="commandContext">CloudArchive's raw command context.</param>
    /// <param name="sourceFolderPath">Local folder path.</param>
    /// <param name="sourceFileName">Local file name or wildcard mask.</param>
    /// <param name="remoteFolderPath">Remote folder path.</param>
    /// <param name="fileExistsOption">What to do {Fail, Overwrite, Skip, Increment(filename) } if file already exists on the remote service.</param>
    /// <param name="preserveLastModifiedTime">Determines if last modified time of the local file should be preserved on the remote service.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    public async Task UploadFilesAsync(
        FileTransferCommandContextBase commandContext, string sourceFolderPath, string sourceFileName, string remoteFolderPath,
        FileExistsOption fileExistsOption, bool preserveLastModifiedTime,
        CancellationToken cancellationToken)
    {
        // This check runs before the wildcard test, so a blank remote folder is rejected in both
        // branches; commandContext, sourceFolderPath and sourceFileName are not checked here.
        if (string.IsNullOrWhiteSpace(remoteFolderPath))
            throw new ArgumentException(StringResolver.Lookup(-1523408721), nameof(remoteFolderPath));

        // Cancellation is checked before local files are enumerated and before any session is
        // opened.
        cancellationToken.ThrowIfCancellationRequested();

        if (FilesFilterUtil.IsWildCard(sourceFileName))
        {
            // In the wildcard branch the remote folder is prepared by NixBasedPathUtil rather than
            // by the handler, unlike every other entry point.
            remoteFolderPath = NixBasedPathUtil.PreparePath(remoteFolderPath, true, true, false);

            string [] uploadableLocalFilePaths = GetLocalFiles(sourceFolderPath, sourceFileName);
            // An empty match returns before any session is opened, so a mask that matches nothing
            // makes no remote call and raises no error.
            if (!ArrayHelpers.HasItems(uploadableLocalFilePaths))
                return;

            FileTransferSession session = await _handler.GetOrOpenSession(commandContext, cancellationToken);
            var context = new FileTransferHandlerContext(session, commandContext);

            foreach (string uploadableLocalFilePath in uploadableLocalFilePaths)
            {
                // A file matched by the mask may be removed before its turn comes; such entries
                // are skipped rather than failing the whole batch.
                if (File.Exists(uploadableLocalFilePath))
                {
                    await UploadFileCoreAsync(context, uploadableLocalFilePath, remoteFolderPath, fileExistsOption, preserveLastModifiedTime, cancellationToken);
                }
            }

            // The post-upload routine runs once per batch, after every file has been uploaded, not
            // once per file.
            if (_handler.TryResolveFeature(out IShouldDoPostUploadRoutineAsync postUploadRoutine))
                await postUploadRoutine.DoPostUploadRoutine(context, cancellationToken);
        }
        else
        {
            // A plain file name is joined to the folder and routed through the single-file path,
            // so it gets that method's argument checks, the local file check and its own
            // post-upload routine.
            await UploadFileToFolderAsync(commandContext, Path.Combine(sourceFolderPath, sourceFileName), remoteFolderPath, fileExistsOption, preserveLastModifiedTime, cancellationToken);
        }
    }

    /// <summary>
    ///     Browse and list entities.
    /// </summary>
    /// <param name="commandContext">Command context.</param>
    /// <param name="browseEntityTypes">Level of browsing by types.</param>
    /// <param name="remoteFolderPath">Root folder path from which browsing will start.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <param name="deeply">Determines whether browsing will be recursively.</param>
    public async Task<ListCloudFilesResult> ListFilesAsync(
        FileTransferCommandContextBase commandContext,
        BrowseEntityTypes browseEntityTypes,
        string remoteFolderPath,
        CancellationToken cancellationToken,
        bool deeply = false)
    {
        // The path is prepared before any session is opened; no null check is made here.
        remoteFolderPath = _handler.PrepareRemoteFolderPath(remoteFolderPath);
        
        FileTransferSession session = await _handler.GetOrOpenSession(commandContext, cancellationToken);
        var context = new FileTransferHandlerContext(session, commandContext);
        
        // The browseEntityTypes argument is forwarded, so the caller chooses which entity types
        // are listed.
        return await ListEntitiesCoreAsync(context, browseEntityTypes, remoteFolderPath, cancellationToken, deeply);
    }

    /// <summary>
    ///     Downloads one file from the remote service.
    /// </summary>
    /// <param name="commandContext">CloudArchive's raw command context.</param>
    /// <param name="remoteFilePath">Remote path to the file to be downloaded.</param>
    /// <param name="stream">Destination stream.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Tuple of local file path (or URL) and size.</returns>
    public async Task<Tuple<string, long?>> DownloadStreamAsync(FileTransferCommandContextBase commandContext,
        string remoteFilePath, Stream stream, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Blank paths are rejected before preparation; unlike the other entry points this raises a
        // plain Exception, not an ArgumentException.
        if (string.IsNullOrWhiteSpace(remoteFilePath))
            throw new Exception("The remote file path not specified (invalid value).");

        remoteFilePath = _handler.PrepareRemoteFilePath(remoteFilePath);

        // The feature is resolved before the session is opened, so a handler without stream
        // download fails without opening a connection.
        if (!_handler.TryResolveFeature(out ICanDownloadFileStreamAsync handler))
            throw new NotSupportedException($"Download file stream not supported by {_handler.GetType().Name} - {CSystem.TLSK.S_2272}");

        FileTransferSession session = await _handler.GetOrOpenSession(commandContext, cancellationToken);
        var context = new FileTransferHandlerContext(session, commandContext);

        Tuple<string, long?> downloadInfo = await handler.DownloadFileAsync(context, remoteFilePath, stream, cancellationToken);
        return downloadInfo;
    }

    /// <summary>
    ///     Returns information about whether such file exists (null if the check is not supported).
    /// </summary>
    public async Task<bool?> FileExistsAsync(FileTransferCommandContextBase commandContext, string remoteFilePath, CancellationToken cancellationToken)
    {
        // Null means the handler cannot check existence, not that the file is absent; callers must
        // tell null apart from false. No session is opened in that case.
        if (!_handler.TryResolveFeature(out ICanCheckIsRemoteFileExists handler))
            return null;

        FileTransferSession session = await _handler.GetOrOpenSession(commandContext, cancellationToken);
        var context = new FileTransferHandlerContext(session, commandContext);

        bool result = await handler.IsRemoteFileExists(context, remoteFilePath, cancellationToken);

        return result;
    }
    
    /// <summary>
    ///     Returns information about whether such file or folder exists (e.g. output parameter).
    /// </summary>
    public async Task<bool?> FolderExistsAsync(FileTransferCommandContextBase commandContext, string remoteFolderPath, CancellationToken token)
    {
        // Folders are checked through the same file-existence feature, and the path is passed as
        // given, without folder path preparation.
        if (!_handler.TryResolveFeature(out ICanCheckIsRemoteFileExists handler))
            return null;

        FileTransferSession session = await _handler.GetOrOpenSession(commandContext, token).ConfigureAwait(false);
        var context = new FileTransferHandlerContext(session, commandContext);

        bool result = await handler.IsRemoteFileExists(context, remoteFolderPath, token).ConfigureAwait(false);
        
        return result;
    }

    public string PrepareRemoteFolderPath(string path)
    {
        return _handler.PrepareRemoteFolderPath(path);
    }

    #endregion

    #region Methods: Private

    private async Task<ListCloudFilesResult> ListEntitiesCoreAsync(
        FileTransferHandlerContext context,
        BrowseEntityTypes browseEntityTypes,
        string remoteFolderPath,
        CancellationToken cancellationToken,
        bool deeply)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // GetFeature is used instead of TryResolveFeature, so listing has no soft fallback when
        // the handler lacks the feature.
        return await _handler.GetFeature<ICanListFilesAsync>().ListFilesAsync(context, browseEntityTypes, remoteFolderPath, cancellationToken, deeply);
    }

    #endregion
}
