using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Morph.CSContracts.Util;
using Morph.CSContracts;
using Morph.DataDrivers.FileTransfer.Handlers;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataDrivers.FileTransfer.Exceptions;

namespace Morph.DataDrivers.FileTransfer.Service
{
	/// <summary>
	/// Provides API methods for file list, upload and download to and from a remote file share server
	/// </summary>
	public abstract partial class FileTransferClient : IDisposable
	{
		/// <summary>
		/// Download a file using the file transfer service
		/// </summary>
		/// <param name="context">The handler context of the opened session</param>
		/// <param name="remoteFilePath">the remote file path to transfer</param>
		/// <param name="targetFolderPath">the local target folder path to place</param>
		/// <param name="fileExistsOption">what to do when the local target file already exists</param>
		/// <param name="cancellationToken">cancellation token</param>
		/// <returns>void</returns>
		public async Task DownloadFileAsync(
			FileTransferHandlerContext context,
			string remoteFilePath,
			string targetFolderPath,
			FileExistsOption fileExistsOption,
			CancellationToken cancellationToken)
		{
			// Cancellation is checked before any local folder or temp file is created.
			cancellationToken.ThrowIfCancellationRequested();

			if (String.IsNullOrWhiteSpace(remoteFilePath))
			{
				throw new Exception($"{nameof(remoteFilePath)} is not set. Please set it to a valid remote cloud file path beginning with a slash.");
			}
			FileSystemUtil.CheckFolder(targetFolderPath, allowCreate: true);
			// The download goes to a randomly named file in the target folder first, because the
			// final name is only known once the remote side reports the source file name.
			string actualTargetFullPath = FileSystemUtil.GetRandomTempFileNameInFolder(targetFolderPath, tempFileNamePrefix: String.Empty, ensureTheFileNameDoesnotExist: true);

			try
			{
				string sourceFileName = null;
				// A stream-capable handler is preferred; otherwise the handler writes to the temp
				// path itself. Either way the temp path is the only place data lands before
				// relocation.
				if (this._handler.TryResolveFeature<ICanDownloadFileStreamAsync>(out var downloadStreamFeature))
				{
					// download stream feature is available, so try with it
					using (var downloadedFileStream = File.Open(actualTargetFullPath, FileMode.Create))
					{
						var downloadStreamResult = await downloadStreamFeature.DownloadFileAsync(
							context,
							remoteFilePath,
							downloadedFileStream,
							cancellationToken);
						// Item1 of the stream result is taken as the source file name used to
						// build the final local path.
						sourceFileName = downloadStreamResult.Item1;
					}
				}
				else
				{
					// try with download file feature which writes to a local physical file path
					var feature = this._handler.GetFeature<ICanDownloadFileAsync>();
					string downloadedFileName = await feature.DownloadFileAsync(
						context,
						remoteFilePath,
						actualTargetFullPath,
						cancellationToken);
					sourceFileName = downloadedFileName;
				}

				// The final local name comes from the remote-reported name, sanitized for the
				// local file system, not from remoteFilePath.
				var targetInfo = ContractsUtil.SanitizeFullPathForFileSystem(targetFolderPath, sourceFileName);
				string actualTargetFileFullPath = targetInfo.Item1;
				string actualTargetFileName = targetInfo.Item2;

				bool shouldRelocateTheTempFileToDesignatedTargetFolder = false;
				// This existence check runs after the download has finished, so a skipped or
				// rejected file has still been fully transferred before it is dropped.
				if (File.Exists(actualTargetFileFullPath))
				{
					switch (fileExistsOption)
					{
						case FileExistsOption.ReplaceExistingFile:
							shouldRelocateTheTempFileToDesignatedTargetFolder = true;
							break;
						case FileExistsOption.ReturnError:
							throw new Exception($"There is a local file with name {actualTargetFileName} in folder {targetFolderPath} and thus the file cannot be downloaded into the said folder unless instructed to choose another option. Please set Replace option to 'Replace existing file' to replace existing files by another will force the transfer client to automatically replace existing files.");
						case FileExistsOption.SkipFile:
							shouldRelocateTheTempFileToDesignatedTargetFolder = false;
							break;
						default:
							throw new NotImplementedException($"The file exists option {fileExistsOption} is not supported");
					}
				}
				else
				{
					// there is no file existing in the target already, so the sanitized final local target full file path will be used and a temp file will be moved and replace it
					shouldRelocateTheTempFileToDesignatedTargetFolder = true;
				}

				// if to relocate, the old file (if aready exists) will be automatically replaced
				if (shouldRelocateTheTempFileToDesignatedTargetFolder)
				{
					// Relocation always uses replace mode: either no target exists or
					// ReplaceExistingFile was chosen, so the user's option has already been
					// applied above.
					FileSystemUtil.ReplaceTargetFileWithTempFile(
						targetFullFilePath: actualTargetFileFullPath,
						tempFileToReplaceTheTargetFileWith: actualTargetFullPath,
						fileExistsOption: FileExistsOptionWithRename.Overwrite,
						cancellationToken: cancellationToken);
				}
				
			}
			finally
			{
				// delete temp file if it still exists
				FileSystemUtil.DeleteTempFileIfExists(actualTargetFullPath, safeMode: true);
			}
		}

		/// <summary>
		/// Download an entire folder and its contents recursively using the transfer service
		/// </summary>
		/// <param name="context">Command context info</param>
		/// <param name="remoteFolderPath">the remote folder path</param>
		/// <param name="targetFolderPath">the local target folder path to place the downloaded folder within as a direct child of the target folder</param>
		/// <param name="cancellationToken">cancellation token</param>
		/// <returns>void</returns>
		public async Task DownloadFolder(FileTransferCommandContextBase context, string remoteFolderPath, string targetFolderPath, CancellationToken cancellationToken)
		{
			if (String.IsNullOrWhiteSpace(remoteFolderPath))
			{
				throw new ArgumentException($"The argument has to be set to a valid remote folder path", nameof(remoteFolderPath));
			}
			FileSystemUtil.CheckFolder(targetFolderPath, allowCreate: true);
			// The remote path is normalized by the handler before the session is opened, so
			// feature calls always receive the handler's canonical form.
			remoteFolderPath = this._handler.PrepareRemoteFolderPath(remoteFolderPath);
			var handlerContext = new FileTransferHandlerContext(
				await this._handler.GetOrOpenSession(context, cancellationToken),
				context);
			
			
			// GetFeature is used rather than TryResolveFeature, so a handler without whole-folder
			// download fails here instead of falling back.
			await this._handler.GetFeature<ICanDownloadEntireFolderAsync>().DownloadEntireFolderAsync(
					handlerContext,
					remoteFolderPath,
					targetFolderPath,
					cancellationToken);
		}

		/// <summary>
		/// Call the upload stream, then call the DoPostUploadRoutine if it exists in its own feature with the same handler context
		/// </summary>
		public async Task UploadSingleFileStreamAsync(
			FileTransferCommandContextBase context,
			Stream fileSourceStream,
			string fileName,
			string remoteTargetFolderPath,
			FileExistsOption fileExistsOption,
			bool preserveTimestamp,
			CancellationToken cancellationToken)
		{
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}
			if (fileSourceStream == null)
			{
				throw new ArgumentNullException(nameof(fileSourceStream));
			}
			StringUtil.EnsureNonEmptyStringArgument(fileName, nameof(fileName));
			if (remoteTargetFolderPath == null)
			{
				throw new ArgumentNullException(nameof(remoteTargetFolderPath));
			}

			// prepare the remote folder path always
			remoteTargetFolderPath = this._handler.PrepareRemoteFolderPath(remoteTargetFolderPath);
			var sessionObject = await this._handler.GetOrOpenSession(context, cancellationToken);
			var handlerContext = new FileTransferHandlerContext(sessionObject, context);

			await this.InternalUploadSingleFileStreamAsync(handlerContext, fileSourceStream, fileName, remoteTargetFolderPath, fileExistsOption, preserveTimestamp, cancellationToken);

			// The post-upload routine is optional and runs with the same handler context, and
			// therefore the same session, only after the upload call has completed without
			// throwing.
			if (this._handler.TryResolveFeature<IShouldDoPostUploadRoutineAsync>(out var postUploadRoutineFeature))
			{
				await postUploadRoutineFeature.DoPostUploadRoutine(handlerContext, cancellationToken);
			}
		}

		/// <summary>
		/// List the folders within a remote folder
		/// </summary>
		public async Task<ListCloudFilesResult> ListCloudFilesAsync(
			FileTransferCommandContextBase context,
			string remoteFolderPath,
			CancellationToken cancellationToken)
		{
			remoteFolderPath = this._handler.PrepareRemoteFolderPath(remoteFolderPath);
			var sessionObject = await this._handler.GetOrOpenSession(context, cancellationToken);

			// Only folders are listed; the trailing false is passed through unchanged to
			// ListEntitiesCoreAsync.
			var result = await this.ListEntitiesCoreAsync(
				new FileTransferHandlerContext(sessionObject, context),
				BrowseEntityTypes.Folders,
				remoteFolderPath,
				cancellationToken,
				false);

			return result;
		}

		/// <summary>
		/// Rename a remote file
		/// </summary>
		public async Task RenameFileAsync(
			FileTransferCommandContextBase context,
			string remoteFilePath,
			string newFilePath,
			FileNotFoundOption fileNotFoundOption,
			FileExistsOption fileExistsOption,
			CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();
			if (String.IsNullOrWhiteSpace(remoteFilePath))
			{
				throw new ArgumentException($"The {nameof(remoteFilePath)} must be set to a valid cloud file path", nameof(remoteFilePath));
			}
			if (String.IsNullOrWhiteSpace(newFilePath))
			{
				throw new ArgumentException($"The {nameof(newFilePath)} must be set to a valid cloud file path", nameof(newFilePath));
			}

			remoteFilePath = this._handler.PrepareRemoteFilePath(remoteFilePath);
			newFilePath = this._handler.PrepareRemoteFilePath(newFilePath);
			var sessionObject = await this._handler.GetOrOpenSession(context, cancellationToken);
			var handlerContext = new FileTransferHandlerContext(sessionObject, context);
			
			// The existence rules below apply only when the handler can check remote files;
			// without that feature the rename is attempted directly, and fileNotFoundOption and
			// fileExistsOption are ignored.
			if (this._handler.TryResolveFeature<ICanCheckIsRemoteFileExists>(out var checkIfRemoteFileExistsFeature))
			{
				// Both paths are checked before either result is acted on, so a missing source
				// costs one extra remote call for the target.
				bool sourceFileExists = await checkIfRemoteFileExistsFeature.IsRemoteFileExists(
					handlerContext,
					remoteFilePath,
					cancellationToken);
				bool targetFileExists = await checkIfRemoteFileExistsFeature.IsRemoteFileExists(
					handlerContext,
					newFilePath,
					cancellationToken);
				if (!sourceFileExists)
				{
					// take action according to the fileNotFoundOption setting
					if (fileNotFoundOption == FileNotFoundOption.ReturnError)
					{
						throw new ServerFileNotFoundException(remoteFilePath, $"The source file {remoteFilePath} does not exist in the remote location and thus it could not be renamed");
					}
					// Any fileNotFoundOption other than ReturnError makes a missing source a
					// silent no-op.
					return;
				}

				if (targetFileExists)
				{
					// take action according to the fileExistsOption setting
					if (fileExistsOption == FileExistsOption.ReturnError)
					{
						// The parent folder may be null for a path with no parent, so an empty
						// string is passed instead.
						throw new ServerFileAlreadyExistsException(newFilePath, NixBasedPathUtil.GetParentFolderPath(newFilePath) ?? String.Empty);
					}
					else if (fileExistsOption == FileExistsOption.SkipFile)
					{
						return;
					}
					else if (fileExistsOption == FileExistsOption.ReplaceExistingFile)
					{
						// When the target exists, ReplaceExistingFile deletes it first, because the
						// handlers' rename does not overwrite an existing remote file.
						await this._handler.GetFeature<ICanDeleteFileAsync>().DeleteFileAsync(handlerContext, newFilePath, cancellationToken);
					}
				}
			}

			// The rename runs only when the target is absent or deleted, the existence check is
			// unavailable, or no listed option matched.
			if (this._handler.TryResolveFeature<ICanRenameFileAsync>(out var renameFileFeature))
			{
				// try with rename feature
				await renameFileFeature.RenameFileAsync(handlerContext, remoteFilePath, newFilePath, cancellationToken);
			}
			else
			{
				throw new NotSupportedException("Could not locate a suitable feature to rename (move) a file in the remote specified. The only way to proceed is to add a compatible feature by contacting support@vendor.example to ask them to extend the binary features to support remote file rename for the fileshare used, or to extend the features to support bridging a remote move operation as downloading and uploading and making server returning a temporary local path on which the remote end would change the name of.");
			}
		}

		/// <summary>
		/// Check if a remote folder exists in the server. If it cannot be determined for certain, null is returned
		/// </summary>
		public async Task<bool?> IsRemoteFolderExists(FileTransferCommandContextBase context, string remoteFolderPath, CancellationToken cancellationToken)
		{
			// Null means "unknown" and is returned without opening a session; callers must not
			// treat it as false.
			if (this._handler.TryResolveFeature<ICanCheckIsRemoteFolderExists>(out var feature))
			{
				var sessionObject = await this._handler.GetOrOpenSession(context, cancellationToken);
				var handlerContext = new FileTransferHandlerContext(sessionObject, context);
				// Unlike the other methods, the folder path is passed to the feature without
				// PrepareRemoteFolderPath.
				bool result = await feature.IsRemoteFolderExists(handlerContext, remoteFolderPath, cancellationToken);

				return result;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Determine if a file may be written into the remote folder according to the file exists option
		/// </summary>
		public async Task<bool> IsReadyToTransferFileWithOption(FileTransferHandlerContext context, string remoteFolderPath, string fileName, FileExistsOption fileExistsOption, CancellationToken cancellationToken)
		{
			// The path is combined with the handler's own separator rules, e.g. folder "/a" and
			// name "b.txt" giving the handler's form of "/a/b.txt".
			string remoteFilePath = this._handler.PathCombine(remoteFolderPath, fileName);

			// existing files get replaced anyway, so there is nothing to check
			if (fileExistsOption == FileExistsOption.ReplaceExistingFile)
			{
				return true;
			}

			// A missing existence check is an error here because SkipFile and ReturnError cannot
			// be honoured without knowing whether the file exists.
			if (this._handler.TryResolveFeature<ICanCheckIsRemoteFileExists>(out var isRemoteFileExistsFeature) == false)
			{
				throw new SystemFailureException($"Cannot investigate the remote source in order to determine establish a existence check for the remote file. The current file existence rule to consider in reading the remote file is {EnumUtil.GetEnumDescription(fileExistsOption)}, which may lead into a failure. If it is not known before hand if the file exist already, there is no way to say if the file could be read back or not. So this check must be performed reliably.");
			}
			bool fileAlreadyExists = await isRemoteFileExistsFeature.IsRemoteFileExists(context, remoteFilePath, cancellationToken);
			// A file that does not exist yet may always be written, whatever the option.
			if (fileAlreadyExists == false)
			{
				// the file does not exist already so no matter what is the fileExistsOption specified, 
				// the file will get created so the function shall return true to base the decision on new file
				return true;
			}
			switch (fileExistsOption)
			{
				case FileExistsOption.SkipFile:
					// False tells the caller to skip this file without raising an error.
					return false;
				case FileExistsOption.ReturnError:
					// The exception takes the bare file name and the prepared folder path, not the
					// combined file path.
					throw new ServerFileAlreadyExistsException(fileName, this._handler.PrepareRemoteFolderPath(remoteFolderPath));
				default:
					throw new NotImplementedException("Code control should not reach here. Please check and fix.");
			}
		}
	}

}
