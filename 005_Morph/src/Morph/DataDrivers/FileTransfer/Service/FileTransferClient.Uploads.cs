using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileTransfer.Exceptions;
using Morph.DataDrivers.FileTransfer.Handlers;
using Morph.DataDrivers.FileTransfer.Models;

namespace Morph.DataDrivers.FileTransfer.Service
{
    public abstract partial class FileTransferClient : IDisposable
    {
        /// <summary>
        ///     Upload file to a remote folder using specified server. Uses File.OpenRead() to open a file stream
        ///     and then passes the stream to the handler, if the handler supports uploading from a stream.
        /// </summary>
        /// <param name="handlerContext"></param>
        /// <param name="localFilePath"></param>
        /// <param name="remoteFolderPath"></param>
        /// <param name="existsOption"></param>
        /// <param name="forceDirectUpload">Skip uploading via a temp file even if the handler prefers it.</param>
        /// <param name="cancellationToken">Token to cancel the operation.</param>
        /// <exception cref="FileNotFoundException">Local file not exist.</exception>
        /// <exception cref="NotSupportedException">The handler does not support uploading files.</exception>
        /// <exception cref="OperationCanceledException">CancellationToken has been cancelled.</exception>
        private async Task UploadFileCoreAsync(
            FileTransferHandlerContext handlerContext,
            string localFilePath,
            string remoteFolderPath,
            FileExistsOption existsOption,
            bool forceDirectUpload,
            CancellationToken cancellationToken)
        {
            // check cancellation
            cancellationToken.ThrowIfCancellationRequested();

            // remote file folder path must only contain the remote folder path without the file name
            // the file name will be determined based on the local file name
            var localFileName = Path.GetFileName(localFilePath);

            // make sure that remote file does not exist (if required)
            var shouldUpload = await TryUploadFileAsync(handlerContext, localFileName, remoteFolderPath, existsOption, cancellationToken);
            // The existence check runs before any local stream is opened, so a skipped file never
            // causes a read of the local file.
            if (!shouldUpload)
            {
                return;
            }

            // Only the Overwrite option asks the handler to replace an existing remote file; every
            // other option reaches this point only after TryUploadFileAsync has cleared the way,
            // so the handler is told not to overwrite.
            var isFileExistsAndShouldOverwrite = existsOption == FileExistsOption.Overwrite;
            var remoteFilePath = _handler.PathCombine(remoteFolderPath, localFileName);

            // if required - use temp file for uploading
            if (!forceDirectUpload && (_handler is IShouldUploadViaTempFileAsync))
            {
                // The temp-file route takes priority over the direct routes whenever the handler
                // implements it and the caller has not forced a direct upload.
                using var localFileStream = File.OpenRead(localFilePath);
                await PushFileToServerViaTempFile(handlerContext, localFileStream, isFileExistsAndShouldOverwrite, remoteFolderPath, localFileName, cancellationToken);
            }
            else if (_handler.TryResolveFeature<ICanUploadFileStreamAsync>(out var canUploadFileFromStreamHandler))
            {
                // A stream upload is preferred over a path upload when the handler offers both,
                // and the stream is disposed when this branch ends.
                using var stream = File.OpenRead(localFilePath);
                await canUploadFileFromStreamHandler.UploadFileAsync(handlerContext, stream, remoteFilePath, cancellationToken, isFileExistsAndShouldOverwrite);
            }
            else if (_handler.TryResolveFeature<ICanUploadFileAsync>(out var canUploadFileHandler))
            {
                // The local path is handed to the handler unopened, so opening and reading the
                // file is left to the handler.
                await canUploadFileHandler.UploadFileAsync(handlerContext, localFilePath, remoteFilePath, cancellationToken, isFileExistsAndShouldOverwrite);
            }
            else
            {
                // If Handler supports neither ICanUploadFileStream nor ICanUploadFile then an exception is thrown.
                throw new NotSupportedException($"Current {nameof(FileTransferClient)} does not fully support \"UploadFile()\" functionality.");
            }
        }

        public async Task DeleteFileAsync(
            string remoteFilePath,
            FileNotFoundOption notFoundOption,
            FileTransferCommandContextBase commandContext,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (string.IsNullOrWhiteSpace(remoteFilePath))
            {
                throw new Exception("File path cannot be null or empty");
            }

            // The path is prepared only after the blank check, so a whitespace-only path fails
            // with this exception and is never passed to the handler.
            remoteFilePath = _handler.PrepareRemoteFilePath(remoteFilePath);

            // A session is opened only once the arguments have passed validation.
            var session = await _handler.GetOrOpenSession(commandContext, cancellationToken);
            var handlerContext = new FileTransferHandlerContext(session, commandContext);

            await DeleteFileCoreAsync(handlerContext, remoteFilePath, notFoundOption, cancellationToken);
        }

        /// <summary>
        ///     Upload the content of a stream as a file to a remote folder using specified server.
        /// </summary>
        /// <param name="handlerContext"></param>
        /// <param name="sourceStream">Stream with the file content.</param>
        /// <param name="fileName">Name of the remote file.</param>
        /// <param name="remoteFolderPath"></param>
        /// <param name="existsOption"></param>
        /// <param name="forceDirectUpload">Skip uploading via a temp file even if the handler prefers it.</param>
        /// <param name="cancellationToken">Token to cancel the operation.</param>
        /// <exception cref="NotSupportedException">The handler does not support uploading from a stream.</exception>
        /// <exception cref="OperationCanceledException">CancellationToken has been cancelled.</exception>
        public async Task UploadFileStreamAsync(
            FileTransferHandlerContext handlerContext,
            Stream sourceStream,
            string fileName,
            string remoteFolderPath,
            FileExistsOption existsOption,
            bool forceDirectUpload,
            CancellationToken cancellationToken)
        {
            // check cancellation
            cancellationToken.ThrowIfCancellationRequested();

            var isFileExistsAndShouldOverwrite = existsOption == FileExistsOption.Overwrite;

            // make sure that remote file does not exist (if required)
            var shouldUpload = await TryUploadFileAsync(handlerContext, fileName, remoteFolderPath, existsOption, cancellationToken);
            // A false result means the remote file exists and the exists option says to leave it,
            // so the call ends quietly without touching the stream.
            if (!shouldUpload)
            {
                return;
            }

            // if required - use temp file for uploading
            if (!forceDirectUpload && (_handler is IShouldUploadViaTempFileAsync))
            {
                // The caller owns the stream, so it is not disposed here; only the local-file
                // upload path opens and disposes its own stream.
                await PushFileToServerViaTempFile(handlerContext, sourceStream, isFileExistsAndShouldOverwrite, remoteFolderPath, fileName, cancellationToken);
            }
            else if (_handler.TryResolveFeature<ICanUploadFileStreamAsync>(out var canUploadFileFromStreamHandler))
            {
                // The remote path is built only on the direct-stream route; the temp-file route
                // receives the folder and file name separately.
                var remoteFilePath = _handler.PathCombine(remoteFolderPath, fileName);
                await canUploadFileFromStreamHandler.UploadFileAsync(handlerContext, sourceStream, remoteFilePath, cancellationToken, isFileExistsAndShouldOverwrite);
            }
            else
            {
                throw new NotSupportedException($"Current {nameof(FileTransferClient)} does not support uploading a file from a stream.");
            }
        }

        /// <summary>
        ///     Renames a remote folder. The command stops if the target folder already exists to prevent accidental overwriting.
        /// </summary>
        /// <param name="remoteFolderPath">Remote folder path to rename.</param>
        /// <param name="targetRemoteFolderPath">New remote folder path.</param>
        /// <param name="notFoundOption"></param>
        /// <param name="folderConflictOption"></param>
        /// <param name="commandContext"></param>
        /// <param name="cancellationToken">Token to cancel the operation.</param>
        /// <exception cref="ArgumentException">'remoteFolderPath' and 'targetRemoteFolderPath' cannot be empty or null.</exception>
        /// <exception cref="ServerFolderNotFoundException">'remoteFolderPath' does not exist.</exception>
        /// <exception cref="ServerFolderConflictException">'targetRemoteFolderPath' already exists.</exception>
        /// <exception cref="OperationCanceledException">CancellationToken has been cancelled.</exception>
        public async Task RenameFolderAsync(
            string remoteFolderPath,
            string targetRemoteFolderPath,
            FolderNotFoundOption notFoundOption,
            FolderConflictOption folderConflictOption,
            FileTransferCommandContextBase commandContext,
            CancellationToken cancellationToken)
        {
            // check cancellation
            cancellationToken.ThrowIfCancellationRequested();

            if (string.IsNullOrWhiteSpace(remoteFolderPath))
            {
                throw new ArgumentException("'remoteFolderPath' cannot be empty or null.", nameof(remoteFolderPath));
            }

            if (string.IsNullOrWhiteSpace(targetRemoteFolderPath))
            {
                throw new ArgumentException($"'{nameof(targetRemoteFolderPath)}' cannot be empty or null.", nameof(targetRemoteFolderPath));
            }

            // The paths are prepared after the blank checks and before the existence checks, so
            // both checks and the rename see the same prepared form.
            remoteFolderPath = _handler.PrepareRemoteFolderPath(remoteFolderPath);
            targetRemoteFolderPath = _handler.PrepareRemoteFolderPath(targetRemoteFolderPath);

            var session = await _handler.GetOrOpenSession(commandContext, cancellationToken);
            var handlerContext = new FileTransferHandlerContext(session, commandContext);

            if (_handler.TryResolveFeature<ICanCheckIsRemoteFolderExists>(out var folderExistenceHandler))
            {
                // Both paths are checked before either option is applied, so a missing source is
                // reported even when the target also exists.
                var isOldFolderExists = await folderExistenceHandler.IsRemoteFolderExists(handlerContext, remoteFolderPath, cancellationToken);
                var isNewFolderExists = await folderExistenceHandler.IsRemoteFolderExists(handlerContext, targetRemoteFolderPath, cancellationToken);

                // A missing source folder ends the call before the conflict check, so the conflict
                // option never applies to a folder that is not there.
                if (!isOldFolderExists)
                {
                    if (notFoundOption == FolderNotFoundOption.Fail)
                    {
                        throw new ServerFolderNotFoundException(remoteFolderPath, $"Cannot rename remote folder at path [{remoteFolderPath}] because it does not exist!");
                    }
                    // Any not-found option other than Fail skips the rename without raising an
                    // error.
                    return;
                }

                if (isNewFolderExists)
                {
                    if (folderConflictOption == FolderConflictOption.HaltProjectExecution)
                    {
                        throw new ServerFolderConflictException(targetRemoteFolderPath, $"Cannot rename remote folder because there is an existing destination folder at path [{targetRemoteFolderPath}].");
                    }

                    // Any conflict option other than Fail leaves both folders as they are and ends
                    // without renaming.
                    return;
                }
            }

            // When the handler cannot check folder existence, the not-found and conflict options
            // are not applied here and the rename goes straight to the handler.
            await _handler.GetFeature<ICanRenameFolder>().RenameFolderAsync(
                handlerContext,
                remoteFolderPath,
                targetRemoteFolderPath,
                cancellationToken);
        }

        /// <summary>
        ///     Upload several local files to a remote folder using specified server. Existing remote files are overwritten.
        /// </summary>
        /// <param name="commandContext"></param>
        /// <param name="localFilePaths">Local files to upload.</param>
        /// <param name="remoteFolderPath"></param>
        /// <param name="forceDirectUpload">Skip uploading via a temp file even if the handler prefers it.</param>
        /// <param name="cancellationToken">Token to cancel the operation.</param>
        /// <exception cref="ArgumentNullException">An argument is null.</exception>
        /// <exception cref="OperationCanceledException">CancellationToken has been cancelled.</exception>
        public async Task UploadFilesAsync(
            FileTransferCommandContextBase commandContext,
            IEnumerable<string> localFilePaths,
            string remoteFolderPath,
            bool forceDirectUpload,
            CancellationToken cancellationToken)
        {
            // All arguments are checked before the cancellation check, so a null argument is
            // reported even when the token is already cancelled.
            if (commandContext is null)
            {
                throw new ArgumentNullException($"\"{nameof(commandContext)}\" should not be null.");
            }

            if (localFilePaths is null)
            {
                throw new ArgumentNullException($"\"{nameof(localFilePaths)}\" should not be null.");
            }

            if (remoteFolderPath is null)
            {
                throw new ArgumentNullException($"\"{nameof(remoteFolderPath)}\" should not be null.");
            }

            // check cancellation
            cancellationToken.ThrowIfCancellationRequested();

            // The folder path is prepared once and reused for every file in the batch.
            remoteFolderPath = _handler.PrepareRemoteFolderPath(remoteFolderPath);

            // One session and one handler context are shared by all the uploads in the batch.
            var session = await _handler.GetOrOpenSession(commandContext, cancellationToken);
            var handlerContext = new FileTransferHandlerContext(session, commandContext);

            // Files upload one at a time in the given order; a missing local file or a failed
            // upload stops the loop, and the post-upload routine does not run.
            foreach (var localFilePath in localFilePaths)
            {
                // make sure that local file exists
                FileSystemUtil.CheckFile(localFilePath, true);

                // Every file in the batch uses Overwrite, so files already in the remote folder
                // are replaced and never skipped.
                await UploadFileCoreAsync(handlerContext, localFilePath, remoteFolderPath, FileExistsOption.Overwrite, forceDirectUpload, cancellationToken);
            }

            // do all after-uploading routines
            if (_handler.TryResolveFeature<IShouldDoPostUploadRoutineAsync>(out var afterUploadHandler))
            {
                // The post-upload routine runs once after the whole batch, not after each file,
                // and still runs when the list is empty.
                await afterUploadHandler.DoPostUploadRoutine(handlerContext, cancellationToken);
            }
        }
    }
}
