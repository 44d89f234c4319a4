/*
 * Adapts a OneDrive connector to the file transfer handler contracts by sending each operation to
 * the OneDriveDriver held in the session of the handler context. Sessions come from the shared
 * session pool, keyed by connector id and auth version, and a factory builds a driver and wraps it
 * in a OneDriveFileTransferSession. Every driver-backed operation goes through GetDriver, which
 * throws if the session has a close request or holds no driver. Listings are mapped into folder
 * and file info objects with local times, 404 errors on delete become not-found exceptions, and
 * paths are normalised with the Unix-style path utility.
 */
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileTransfer.Exceptions;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataDrivers.FileTransfer.SessionPool;
using Morph.DataDrivers.Integrators;
using Morph.DataDrivers.OneDrive;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Runtime.ExceptionServices;

namespace Morph.DataDrivers.FileTransfer.Handlers
{
	/// <inheritdoc cref="FileTransferHandlerBase" />
	public sealed class OneDriveFileTransferHandler : FileTransferHandlerBase, ICanCheckIsRemoteFileExists,
		ICanListFilesAsync, ICanDownloadFileStreamAsync, ICanUploadFileStreamAsync, ICanDeleteFileAsync,
		ICanDeleteListOfFiles, ICanCreateFolder, ICanDeleteFolder, ICanRenameFolder, ICanCopyFile,
		ICanCheckIsRemoteFolderExists
	{
		/// <summary>
		/// OneDrive data connector
		/// </summary>
		private readonly OneDriveDataConnector _connector;

		/// <inheritdoc />
		public OneDriveFileTransferHandler(
			OneDriveDataConnector connector,
			IFileSessionPool sessionPool) : base(sessionPool)
			=> _connector = connector;

		/// <summary>
		/// Check is the remote file exits
		/// </summary>
		public async Task<bool> IsRemoteFileExists(FileTransferHandlerContext handlerContext, string remoteFilePath,
			CancellationToken cancellationToken) =>
			await GetDriver(handlerContext).CheckFileExists(remoteFilePath, cancellationToken);

		/// <inheritdoc />
		public override bool ExplicitlyCheckEntityType => true;

		/// <inheritdoc />
		public async Task UploadFileAsync(FileTransferHandlerContext context, Stream sourceStream, string destinationPath,
			CancellationToken cancellationToken, bool overwriteIfExists)
		{
			var driver = GetDriver(context);
			bool isZeroLength;
			// Length throws NotSupportedException on non-seekable streams, so such streams are
			// treated as non-empty and take the upload session path.
			try { isZeroLength = sourceStream.Length == 0; }
			catch (NotSupportedException) { isZeroLength = false; }
			if (isZeroLength)
			{
				// An empty stream is written with a single content put call instead of opening an
				// upload session.
				await driver.PutFileContent(sourceStream, overwriteIfExists, destinationPath, cancellationToken);
				return;
			}

			var session = await driver.CreateUploadSession(overwriteIfExists, destinationPath, cancellationToken);
			try
			{
				await session.UploadStream(sourceStream, cancellationToken);
			}
			catch (Exception uex)
			{
				// On any upload failure the remote upload session is cleaned up first, then the
				// original exception is rethrown with its original stack trace preserved by
				// ExceptionDispatchInfo.
				await session.CleanupAsync();
				ExceptionDispatchInfo.Capture(uex).Throw();
			}
		}

		/// <inheritdoc />
		public async Task<ListCloudFilesResult> ListFilesAsync(FileTransferHandlerContext context,
			BrowseEntityTypes entityTypes, string path, CancellationToken cancellationToken, bool listRecursively = false)
		{
			var folderContent = await GetDriver(context).Explore(path, cancellationToken);

			var result = new ListCloudFilesResult { Path = path };
			// The flags are tested independently, so a single call can fill both Folders and
			// Files; a collection whose flag is absent is not assigned here.
			if ((entityTypes & BrowseEntityTypes.Folders) == BrowseEntityTypes.Folders)
			{
				// A folder entry without LastModified makes the whole listing fail with
				// SystemFailureException instead of being skipped.
				result.Folders = folderContent.Where(a => a.IsFolder).Select(a => new CloudFolderInfo
				{
					Name = a.Name,
					Path = a.FullPath,
					Id = a.Id,
					LastModified = a.LastModified?.ToLocalTime() ?? throw new SystemFailureException("LastModified is null"),
					IsHidden = false
				}).ToList();
			}

			if ((entityTypes & BrowseEntityTypes.Files) == BrowseEntityTypes.Files)
			{
				// Files need both Created and LastModified, or the listing fails. CreatedBy and
				// MimeType may be null when the item lacks that data.
				result.Files = folderContent.Where(a => a.IsFile).Select(a => new CloudFileInfo
				{
					Created = a.Created?.ToLocalTime() ?? throw new SystemFailureException("Created date is null"),
					Extension = a.Extension,
					NameWithoutExtension = NixBasedPathUtil.GetFileNameWithoutExtension(a.Name, a.Extension),
					Name = a.Name,
					Id = a.Id,
					Path = a.FullPath,
					Url = a.WebUrl,
					IsHidden = false,
					CreatedBy = a.CreatedBy?.User?.DisplayName,
					LastModified = a.LastModified?.ToLocalTime() ?? throw new SystemFailureException("LastModified is null"),
					FileSizeBytes = a.Size,
					MimeType = a.File?.MimeType
				}).ToList();
			}

			return result;
		}

		/// <inheritdoc />
		public async Task<Tuple<string, long?>> DownloadFileAsync(FileTransferHandlerContext context,
			string remoteSourceFile, Stream destinationStream, CancellationToken cancellationToken)
			=> await GetDriver(context).DownloadFileToStream(remoteSourceFile, destinationStream, cancellationToken);

		/// <inheritdoc />
		public async Task DeleteFileAsync(FileTransferHandlerContext handlerContext, string remoteFilePath,
			CancellationToken cancellationToken)
		{
			try
			{
				await GetDriver(handlerContext).DeleteFile(remoteFilePath, cancellationToken);
			}
			catch (ApiException ex) when (ex.Code == 404)
			{
				// Only a 404 from the API is turned into a file-not-found exception. Other
				// ApiExceptions and errors pass through unchanged.
				throw new ServerFileNotFoundException(remoteFilePath,
					$"Remote file `{remoteFilePath}` was not found on remote OneDrive storage.");
			}
		}

		/// <inheritdoc />
		public async Task CopyFileAsync(FileTransferHandlerContext handlerContext, string filePath,
			string destinationFolderPath, CancellationToken cancellationToken)
			=> await GetDriver(handlerContext).CopyFile(filePath, destinationFolderPath, cancellationToken);

		/// <inheritdoc />
		public async Task CreateFolderAsync(FileTransferHandlerContext handlerContext, string newFolderPath,
			CancellationToken cancellationToken) =>
			await GetDriver(handlerContext).CreateFolder(newFolderPath, cancellationToken);

		/// <inheritdoc />
		public async Task DeleteFolderAsync(FileTransferHandlerContext handlerContext, string remoteFolderPath,
			CancellationToken cancellationToken)
		{
			try
			{
				// Folders are deleted through the same DeleteFile call used for files; only the
				// 404 mapping differs, giving a folder-not-found exception.
				await GetDriver(handlerContext).DeleteFile(remoteFolderPath, cancellationToken);
			}
			catch (ApiException ex) when (ex.Code == 404)
			{
				throw new ServerFolderNotFoundException(remoteFolderPath,
					$"Remote folder `{remoteFolderPath}` was not found on remote OneDrive storage.");
			}
		}

		/// <inheritdoc />
		public async Task RenameFolderAsync(FileTransferHandlerContext handlerContext, string oldPath, string newPath,
			CancellationToken cancellationToken) =>
			await GetDriver(handlerContext).RenameFolder(oldPath, newPath, cancellationToken);

		/// <inheritdoc />
		public override string PrepareRemoteFilePath(string input) => NixBasedPathUtil.PreparePath(input, false, false);

		/// <inheritdoc />
		public override string PrepareRemoteFolderPath(string input) => NixBasedPathUtil.PreparePath(input, false, false, true);

		/// <inheritdoc />
		public override string PathCombine(string folder, string fileName)
		{
			// A null, empty or whitespace-only file name is rejected before any trimming.
			if (string.IsNullOrWhiteSpace(fileName))
				throw new ArgumentException($"{nameof(fileName)} is empty.", nameof(fileName));

			// Slashes and backslashes are stripped from both ends, so "\report.csv/" becomes
			// "report.csv". The name is then appended to the prepared folder path with no
			// separator added in this method.
			fileName = fileName.Trim('/', '\\');
			return NixBasedPathUtil.PreparePath(folder, true, false, true) + fileName;
		}

		/// <inheritdoc />
		public async override Task<FileTransferSession?> GetOrOpenSession(FileTransferCommandContextBase commandContext, CancellationToken cancellationToken)
		{
			// The pool looks up sessions by connector id, auth version and an empty string. The
			// lambda is the factory that builds a new session for this connector.
			return await SessionPool.GetOrOpenSession(_connector.Id.ToString(), _connector.AuthVersion, string.Empty, commandContext, (ctx, cancellation) =>
			{
				var driver = new OneDriveDriver(_connector, SessionPool);
				try
				{
					return Task.FromResult<FileTransferSession>(new OneDriveFileTransferSession(driver));
				}
				catch (Exception)
				{
					// If wrapping the new driver in a session throws, the driver is disposed so it
					// does not leak, and the exception is rethrown.
					driver.Dispose();
					throw;
				}
			}, cancellationToken);
		}

		/// <summary>
		/// Check is the remote folder exits
		/// </summary>
		public Task<bool> IsRemoteFolderExists(FileTransferHandlerContext fileTransferHandlerContext,
			string remoteFolderPath, CancellationToken cancellationToken) =>
			GetDriver(fileTransferHandlerContext).CheckFolderExists(remoteFolderPath, cancellationToken);

		/// <summary>
		/// Get the driver of the active session
		/// </summary>
		private OneDriveDriver GetDriver(FileTransferHandlerContext context)
		{
			// A session that has been asked to close is refused before its driver is used, so no
			// new remote call starts on it.
			if (context.Session.IsSessionCloseRequested)
				throw new Exception($"Session owner {_connector.Id} requested close");

			// The driver is read from the session by type. A session without a OneDriveDriver
			// makes the operation fail immediately.
			return context.Session.GetSession<OneDriveDriver>() ??
				   throw new Exception($"{nameof(OneDriveDriver)} is not specified");
		}
	}
}
