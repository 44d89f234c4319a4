/*
 * Downloads remote files through the handler that owns the connection session, lists remote
 * folders, and holds helpers for uploading through a temporary remote file and for deleting remote
 * files. Each public entry point first normalizes the remote path, either with the handler or with
 * NixBasedPathUtil for wildcard paths. It then gets or opens a session for the command context and
 * wraps session and context in a FileTransferHandlerContext, which is passed to core methods such
 * as DownloadFileCoreAsync and ListEntitiesCoreAsync. Optional handler abilities are reached by
 * casting the handler or through TryResolveFeature and GetFeature.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileTransfer.Exceptions;
using Morph.DataDrivers.FileTransfer.Handlers;
using Morph.DataDrivers.FileTransfer.Models;

namespace Morph.DataDrivers.FileTransfer.Service
{
    public abstract partial class FileTransferClient : IDisposable
    {

        public async Task<ListCloudFilesResult> ListDirectoryAsync(
            FileTransferCommandContextBase context,
            string path,
            CancellationToken ct)
        {
            // The folder path is prepared before the session is opened, and both files and folders
            // are requested from the listing.
            path = _handler.PrepareRemoteFolderPath(path);
            var session = await _handler.GetOrOpenSession(context, ct);
            return await ListEntitiesCoreAsync(new(session, context), BrowseEntityTypes.FilesAndFolders, path, ct, false);
        }

        /// <summary>
        /// Argument checks and cancellation run before any session work, and an empty sequence
        /// returns without opening a session. Files are downloaded one at a time in sequence order,
        /// always with Overwrite, so the first failure stops the rest.
        /// </summary>
        public async Task DownloadFilesAsync(
            FileTransferCommandContextBase context,
            IEnumerable<string> remoteFilePaths,
            string localFolderPath,
            CancellationToken ct)
        {
            ArgumentNullException.ThrowIfNull(context);
            ArgumentNullException.ThrowIfNull(remoteFilePaths);
            StringUtil.EnsureNonEmptyStringArgument(localFolderPath, nameof(localFolderPath));
            ct.ThrowIfCancellationRequested();
            if (remoteFilePaths.Any())
            {
                var session = await _handler.GetOrOpenSession(context, ct);
                var handlerContext = new FileTransferHandlerContext(session, context);
                // One handler context is shared by every download in the loop, so all files go
                // through the same session.
                foreach (var path in remoteFilePaths)
                {
                    var remoteFilePath = _handler.PrepareRemoteFilePath(path);
                    await DownloadFileCoreAsync(
                        handlerContext,
                        remoteFilePath,
                        localFolderPath,
                        FileExistsOption.Overwrite,
                        ct);
                }
            }
        }

        public async Task DownloadFileAsync(
            FileTransferCommandContextBase context,
            string remoteFilePath,
            string localPath,
            FileExistsOption fileExistsOption,
            CancellationToken ct)
        {
            // Cancellation is checked before the remote path is prepared or a session is opened.
            ct.ThrowIfCancellationRequested();
            remoteFilePath = _handler.PrepareRemoteFilePath(remoteFilePath);
            var session = await _handler.GetOrOpenSession(context, ct);
            var handlerContext = new FileTransferHandlerContext(session, context);

            await DownloadFileCoreAsync(handlerContext, remoteFilePath, localPath, fileExistsOption, ct);
        }

        /// <summary>
        /// Uploads content under a random temporary name in the target folder, then moves it into
        /// place. An existing destination is deleted first, and the rename happens only after that
        /// delete succeeds.
        /// </summary>
        private async Task PushFileViaTempFileAsync(
            FileTransferHandlerContext handlerContext,
            string remoteFolderPath,
            string remoteFileName,
            Stream content,
            bool allowOverwrite,
            CancellationToken ct)
        {
            var remoteFullPath = _handler.PathCombine(remoteFolderPath, remoteFileName);
            var remoteTempPath = _handler.PathCombine(remoteFolderPath, _handler.GenerateRandomRemoteTempFilename(remoteFileName));

            Exception? error = null;
            var uploader = _handler as IShouldUploadViaTempFileAsync;
            try
            {
                try
                {
                    // The temporary file is always written with overwrite: true, whatever
                    // allowOverwrite says, because allowOverwrite only governs the final name.
                    await uploader.UploadFileAsync(handlerContext, content, remoteTempPath, ct, overwrite: true);
                }
                catch (Exception ex)
                {
                    // The upload failure is recorded so the cleanup in finally can report this
                    // error rather than its own.
                    error = ex;
                    throw new Exception($"Failed to upload {remoteTempPath}", ex);
                }
                bool destExists;
                try
                {
                    destExists = await uploader.IsRemoteFileExists(handlerContext, remoteFullPath, ct);
                }
                catch (Exception ex)
                {
                    throw new Exception($"Uploaded temporary file but cannot test for existence of existing {remoteFullPath}", ex);
                }
                // With allowOverwrite false and an existing destination, this throws after the
                // temporary file was uploaded, and finally then removes that temporary file.
                if (!allowOverwrite && destExists)
                {
                    throw new Exception($"Cannot upload {remoteFileName} to {remoteFolderPath} since file already exists; set 6th argument to \"Overwrite\" to do so");
                }
                if (destExists)
                {
                    try
                    {
                        await uploader.DeleteFileAsync(handlerContext, remoteFullPath, ct);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception($"Failed to delete existing {remoteFullPath}", ex);
                    }
                }
                try
                {
                    await uploader.RenameFileAsync(handlerContext, remoteTempPath, remoteFullPath, ct);
                }
                catch (Exception ex)
                {
                    throw new Exception($"Failed to rename temporary file to {remoteFullPath}", ex);
                }
            }
            finally
            {
                try
                {
                    // CancellationToken.None lets cleanup run even after ct was cancelled. After a
                    // successful rename the temporary name no longer exists, so nothing is
                    // deleted.
                    var exists = await uploader.IsRemoteFileExists(handlerContext, remoteTempPath, CancellationToken.None);
                    if (exists)
                    {
                        await uploader.DeleteFileAsync(handlerContext, remoteTempPath, CancellationToken.None);
                    }
                }
                catch (Exception ex)
                {
                    // An exception thrown here replaces whatever was leaving the try block. When
                    // the upload itself failed, the original upload error is rethrown as the inner
                    // exception instead of the cleanup error.
                    if (error is not null)
                    {
                        throw new Exception($"Failed to upload {remoteTempPath}", error);
                    }
                    throw new Exception("Failed to delete temporary file", ex);
                }
            }
        }

        /// <summary>
        /// Under None the delete is attempted directly, and a ServerFileNotFoundException from it
        /// is swallowed. Under HaltProjectExecution a missing file raises
        /// DeletedServerFileNotFoundException, found either by the optional pre-check or by the
        /// delete. Any other option throws NotImplementedException before anything is deleted.
        /// </summary>
        private async Task DeleteFileCoreAsync(FileTransferHandlerContext handlerContext, string remoteFilePath, FileNotFoundOption fileNotFoundOption, CancellationToken ct)
        {
            switch (fileNotFoundOption)
            {
                case FileNotFoundOption.None: break;
                case FileNotFoundOption.HaltProjectExecution:
                    {
                        // The existence pre-check runs only if the handler offers
                        // ICanCheckIsRemoteFileExists; otherwise the catch below does the
                        // detection.
                        if (_handler.TryResolveFeature<ICanCheckIsRemoteFileExists>(out var tester))
                        {
                            if (!await tester.IsRemoteFileExists(handlerContext, remoteFilePath, ct))
                            {
                                throw new DeletedServerFileNotFoundException(remoteFilePath);
                            }
                        }
                        break;
                    }
                default:
                    throw new NotImplementedException($"{nameof(fileNotFoundOption)} = {fileNotFoundOption}");
            }
            try
            {
                await _handler.GetFeature<ICanDeleteFileAsync>().DeleteFileAsync(handlerContext, remoteFilePath, ct);
            }
            catch (ServerFileNotFoundException)
            {
                if (fileNotFoundOption == FileNotFoundOption.HaltProjectExecution)
                {
                    throw new DeletedServerFileNotFoundException(remoteFilePath);
                }
            }
        }

        /// <summary>
        /// A path whose last part is not a wildcard goes to DownloadFileAsync, which prepares it
        /// again with the handler. A wildcard such as *.csv lists the folder part and downloads
        /// each matching file into localFolderPath.
        /// </summary>
        public async Task DownloadFilesAsync(
            FileTransferCommandContextBase context,
            string remoteFilesPath,
            string localFolderPath,
            FileExistsOption fileExistsOption,
            CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            // The path is normalized before splitting, so the folder part and the search pattern
            // come from the prepared form.
            remoteFilesPath = NixBasedPathUtil.PreparePath(remoteFilesPath);
            var (remoteFolderPath, searchPattern) = NixBasedPathUtil.SplitPath(remoteFilesPath);
            if (FilesFilterUtil.IsWildCard(searchPattern) == false)
            {
                // not a wildcard
                await DownloadFileAsync(context, remoteFilesPath, localFolderPath, fileExistsOption, ct);
                return;
            }
            var session = await _handler.GetOrOpenSession(context, ct);
            var handlerContext = new FileTransferHandlerContext(session, context);
            // Only files are listed, and matching is done against each entry's Name using the
            // wildcard pattern. ToArray completes listing and filtering before the first download
            // starts.
            var paths = FilesFilterUtil.FilterFilesList((await ListEntitiesCoreAsync(handlerContext, BrowseEntityTypes.Files, remoteFolderPath, ct, false))
                .Files, f=>f.Name, InputFileSearchMode.WildCard, searchPattern, false)
                .ToArray();
            foreach (var pathInfo in paths)
            {
                // Each match's Path goes straight to the core download without
                // PrepareRemoteFilePath, and the caller's fileExistsOption applies to every file.
                await DownloadFileCoreAsync(handlerContext, pathInfo.Path, localFolderPath, fileExistsOption, ct);
            }
        }

    }
}
