/*
 * Connects the generic file transfer contract to Google Drive through the Drive v3 API. Sessions
 * wrap a DriveService built from the user credential. They are pooled under the connector id, its
 * auth version and the chosen drive, so My Drive and each shared drive get separate sessions. A
 * session must already be open on the handler context before any operation runs. Each operation
 * takes the DriveService from that session, resolves the drive id, turns the path into one Drive
 * item, and then calls GoogleDriveUtil. Deletions move items to the trash, and most Google API
 * errors are rethrown as GoogleRequestException with the path in the message.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.Drive.v3;
using MimeKit;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileTransfer.Exceptions;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataDrivers.FileTransfer.SessionPool;
using Morph.DataDrivers.GoogleApi;
using Morph.DataDrivers.GoogleApi.Drive;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Exceptions;
using GoogleRequestException = Morph.DataDrivers.GoogleApi.Drive.GoogleRequestException;
using MimeTypes = MimeKit.MimeTypes;

namespace Morph.DataDrivers.FileTransfer.Handlers;

/// <summary>
/// Declares each file and folder capability through marker interfaces; every public operation
/// repeats the same steps: get service, build actions, resolve path, then act.
/// </summary>
public sealed class GoogleDriveFileTransferHandler : FileTransferHandlerBase,
	ICanCheckIsRemoteFileExists,
	ICanListFilesAsync,
	ICanDownloadFileStreamAsync,
	ICanUploadFileStreamAsync,
	IShouldUploadViaTempFileAsync,
	ICanDeleteFileAsync,
	ICanRenameFileAsync,
	IKnowPathCombine,
	ICanDeleteListOfFiles,
	ICanCreateFolder,
	ICanDeleteFolder,
	ICanRenameFolder,
	ICanCopyFile,
	ICanCheckIsRemoteFolderExists
{
	/// <summary>
	/// Its Id and AuthVersion form part of the session pool key, so sessions are not shared across
	/// connectors or auth versions.
	/// </summary>
	private readonly GoogleDriveDataConnector connector;
	/// <summary>
	/// Every DriveService this handler creates, pooled or not, is built from this one credential.
	/// </summary>
	private readonly UserCredential userCredential;
	private readonly char[] invalidFileNameChars = Path.GetInvalidFileNameChars();

	public GoogleDriveFileTransferHandler(GoogleDriveDataConnector connector, UserCredential userCredential,
		IFileSessionPool sessionPool)
		: base(sessionPool)
	{
		this.connector = connector;
		// A null credential fails here, at construction, rather than later when the first session
		// is opened.
		this.userCredential = userCredential ?? throw new ArgumentNullException(nameof(userCredential));
	}

	public override bool ExplicitlyCheckEntityType => true;

	public UserCredential UserCredential => userCredential;

	private Task<FileTransferSession> CreateNewSession(FileTransferCommandContextBase commandContext,
		CancellationToken cancellationToken)
	{
		var driveService = GoogleDriveUtil.CreateDriveService(UserCredential);
		try
		{
			return Task.FromResult<FileTransferSession>(new GoogleDriveFileTransferSession(driveService));
		}
		catch (Exception)
		{
			// Disposes the freshly created service if wrapping it in a session throws, so a failed
			// session leaves no open service behind.
			driveService.Dispose();
			throw;
		}
	}

	public override async Task<FileTransferSession> GetOrOpenSession(
		FileTransferCommandContextBase commandContext, CancellationToken cancellationToken)
	{
		// Only a Google Drive command context carries the shared-drive settings used in the pool
		// key; any other context type throws before the pool is touched.
		if (commandContext is not GoogleDriveFileTransferCommandContext googleDriveFileTransferCommandContext)
			throw new ArgumentException("Expected Google Drive Command context.", nameof(commandContext));

		// The pool key combines the connector id in "N" format (32 hex digits, no hyphens), the
		// auth version and a drive label. For example, shared drive "Finance" gives
		// "SHARED\Finance" and gets its own session, apart from "MY-DRIVE". The lambda is the
		// factory the pool uses to open a session around a new DriveService, and it disposes that
		// service if session construction fails.
		return await SessionPool.GetOrOpenSession(connector.Id.ToString("N"), connector.AuthVersion,
			googleDriveFileTransferCommandContext.UseSharedDrive
				? $"SHARED\\{googleDriveFileTransferCommandContext.SharedDriveName}"
				: "MY-DRIVE", commandContext,
			(sessionCommandContext, sessionCancellationToken) =>
			{
				var driveService = GoogleDriveUtil.CreateDriveService(UserCredential);
				try
				{
					return Task.FromResult<FileTransferSession>(new GoogleDriveFileTransferSession(driveService));
				}
				catch (Exception)
				{
					driveService.Dispose();
					throw;
				}
			}, cancellationToken).ConfigureAwait(false);
	}

	public override string PrepareRemoteFilePath(string input)
	{
		// File and folder paths go through the same PreparePath call; folder paths add only the
		// root special case below.
		return GoogleDrivePathUtil.PreparePath(input, false, false, true);
	}

	public override string PrepareRemoteFolderPath(string input)
	{
		// A root given as "/" or " / " becomes the empty string before normal preparation runs.
		if (input.Trim() == "/")
			return string.Empty;
		return GoogleDrivePathUtil.PreparePath(input, false, false, true);
	}

	public override string PathCombine(string folder, string fileName)
	{
		// Only the file name is validated; a null or blank folder is passed on to Combine
		// unchanged.
		if (string.IsNullOrWhiteSpace(fileName))
			throw new ArgumentException("Cannot combine a file name that is null or empty.", nameof(fileName));
		return GoogleDrivePathUtil.Combine(folder, fileName);
	}

	private DriveService GetDriveService(FileTransferHandlerContext handlerContext)
	{
		// A session that has been asked to close does not hand out its DriveService.
		if (handlerContext.Session.IsSessionCloseRequested) 
			throw new Exception(messages.SessionFinalized);
		return handlerContext.Session.GetSession<DriveService>();
	}

	private async Task<GoogleDriveActions> GetGoogleDriveActions(DriveService driveService,
		FileTransferHandlerContext handlerContext, CancellationToken cancellationToken)
	{
		// The close request is checked again here because the drive id lookup below makes a
		// network call on that service.
		if (handlerContext.Session.IsSessionCloseRequested)
			throw new Exception(messages.SessionFinalized);
		var commandContext = handlerContext.CommandContextBase as GoogleDriveFileTransferCommandContext;
		// With UseSharedDrive the id is resolved from the shared drive name; otherwise it is
		// resolved for My Drive. This runs on every operation call, so no id is cached between
		// calls.
		var driveId =
			await GoogleDriveUtil.ResolveDriveIdAsync(driveService,
					commandContext.UseSharedDrive,
					commandContext.SharedDriveName,
					cancellationToken)
				.ConfigureAwait(false);
		return await GoogleDriveActions.CreateAsync(driveService, driveId, cancellationToken)
			.ConfigureAwait(false);
	}

	public async Task<ListCloudFilesResult> ListFilesAsync(FileTransferHandlerContext handlerContext,
		BrowseEntityTypes entityTypes, string path, CancellationToken cancellationToken,
		bool listRecursively = false)
	{
		var driveService = GetDriveService(handlerContext);

		// Create google drive
		var googleDrive = await GetGoogleDriveActions(driveService, handlerContext, cancellationToken)
			.ConfigureAwait(false);

		// The path is resolved to path info first; its normalized Path becomes the base for every
		// listed entry's path.
		var pathInfo = await googleDrive.GetPathInfo(path, cancellationToken).ConfigureAwait(false);

		var (_, directory) = await googleDrive
			.FindUniqueFolderWithParentFolderAsync(pathInfo, true, cancellationToken).ConfigureAwait(false);
		// A missing folder is reported as ServerFileNotFoundException, not as a folder-not-found
		// exception.
		if (directory == null)
			throw new ServerFileNotFoundException(path, $"Unknown path '{path}'.");

		// Only these fields are requested. CreateCloudFile and CreateCloudFolder read the times,
		// size and extension from them, and shortcutDetails is included so shortcut entries come
		// with their target data.
		var fields = new[]
		{
			"id", "name", "mimeType", "size", "fileExtension", "createdTime", "modifiedTime", "shortcutDetails"
		};

		IList<global::Google.Apis.Drive.v3.Data.File> files;
		try
		{
			files = await GoogleDriveUtil
				.GetFilesListAsync(driveService, directory.Id, fields, cancellationToken)
				.ConfigureAwait(false);
		}
		catch (Google.GoogleApiException e)
		{
			throw new GoogleRequestException($"Cannot list files in folder '{path}'.", e, false);
		}

		var cloudFilesResult = new ListCloudFilesResult();

		foreach (var file in files)
		{
			// Cancellation is checked for each entry while results are converted, not only during
			// the API call.
			cancellationToken.ThrowIfCancellationRequested();

			// Folders and folder shortcuts are listed as folders only when the Folders flag is
			// set; any other entry is a file. For example, with entityTypes equal to Files alone,
			// every folder is skipped.
			if (file.IsFolderOrFolderShortcut())
			{
				if ((entityTypes & BrowseEntityTypes.Folders) != BrowseEntityTypes.Folders)
					continue;

				cloudFilesResult.Folders.Add(CreateCloudFolder(pathInfo.Path, file));
				continue;
			}

			if ((entityTypes & BrowseEntityTypes.Files) != BrowseEntityTypes.Files)
				continue;

			cloudFilesResult.Files.Add(CreateCloudFile(pathInfo.Path, file));
		}

		// The result keeps the caller's path as given, while entry paths are built from the
		// normalized path.
		cloudFilesResult.Path = path;
		return cloudFilesResult;
	}

	/// <summary>
	/// IsHidden is always false because Drive has no hidden flag here. A folder without a modified
	/// time stops the whole listing with SystemFailureException.
	/// </summary>
	private CloudFolderInfo CreateCloudFolder(string folderPath, global::Google.Apis.Drive.v3.Data.File file)
	{
		return new CloudFolderInfo
		{
			Name = file.Name,
			IsHidden = false,
			Path = this.PathCombine(folderPath, file.Name),
			Id = file.Id,
			LastModified = file.ModifiedTimeDateTimeOffset?.LocalDateTime ??
			               throw new SystemFailureException($"Unexpected {nameof(file.ModifiedTimeDateTimeOffset)}.")
		};
	}

	/// <summary>
	/// A missing size becomes 0 and a missing extension becomes "". Name "report.pdf" with
	/// extension "pdf" gives NameWithoutExtension from the name and that extension. A missing
	/// created or modified time throws.
	/// </summary>
	private CloudFileInfo CreateCloudFile(string folderPath, global::Google.Apis.Drive.v3.Data.File file)
	{
		return new CloudFileInfo
		{
			Name = file.Name,
			Id = file.Id,
			IsHidden = false,
			Extension = file.FileExtension ?? string.Empty,
			NameWithoutExtension =
				NixBasedPathUtil.GetFileNameWithoutExtension(file.Name, file.FileExtension),
			Path = this.PathCombine(folderPath, file.Name),
			MimeType = file.MimeType,
			FileSizeBytes = file.Size ?? 0,
			Created = file.CreatedTimeDateTimeOffset?.LocalDateTime ??
			          throw new SystemFailureException($"Unexpected {nameof(file.CreatedTimeDateTimeOffset)}."),
			LastModified = file.ModifiedTimeDateTimeOffset?.LocalDateTime ??
			               throw new SystemFailureException($"Unexpected {nameof(file.ModifiedTimeDateTimeOffset)}.")
		};
	}

	public async Task<bool> IsRemoteFileExists(FileTransferHandlerContext handlerContext, string remoteFilePath,
		CancellationToken cancellationToken)
	{
		var driveService = GetDriveService(handlerContext);

		// Create google drive
		var googleDrive = await GetGoogleDriveActions(driveService, handlerContext, cancellationToken)
			.ConfigureAwait(false);
		// Existence counts both files and shortcuts to files at the path.
		return await googleDrive.IsUniqueFileOrFileShortcutExists(remoteFilePath, cancellationToken).ConfigureAwait(false);
	}

	public async Task<bool> IsRemoteFolderExists(FileTransferHandlerContext handlerContext, string remoteFolderPath,
		CancellationToken cancellationToken)
	{
		var driveService = GetDriveService(handlerContext);

		// Create google drive
		var googleDrive = await GetGoogleDriveActions(driveService, handlerContext, cancellationToken)
			.ConfigureAwait(false);
		// A folder exists only when FindUniqueFolderAsync resolves the path to one folder.
		var folder = await googleDrive.FindUniqueFolderAsync(remoteFolderPath, true, cancellationToken)
			.ConfigureAwait(false);
		return folder != null;
	}

	public async Task DeleteFileAsync(FileTransferHandlerContext handlerContext, string remoteFilePath,
		CancellationToken cancellationToken)
	{
		var driveService = GetDriveService(handlerContext);

		// Create google drive
		var googleDrive = await GetGoogleDriveActions(driveService, handlerContext, cancellationToken)
			.ConfigureAwait(false);

		// The find result is a nullable pair; both a null pair and a null file in it mean not
		// found.
		var findResult = await googleDrive
			.FindUniqueFileAsync(remoteFilePath, false, cancellationToken).ConfigureAwait(false);
		var file = findResult?.Item2;

		if (file == null)
			throw new ServerFileNotFoundException(remoteFilePath, $"No file '{remoteFilePath}' was found.");

		try
		{
			// Deletion moves the file to the Drive trash instead of removing it permanently.
			await GoogleDriveUtil.MarkFileTrashedAsync(driveService, file.Id, cancellationToken)
				.ConfigureAwait(false);
		}
		catch (Google.GoogleApiException e)
		{
			throw new GoogleRequestException($"Cannot delete file '{remoteFilePath}'.", e, false);
		}
	}

	public async Task CopyFileAsync(FileTransferHandlerContext handlerContext, string filePath,
		string destinationFolderPath, CancellationToken cancellationToken)
	{
		var driveService = GetDriveService(handlerContext);

		// Create google drive
		var googleDrive = await GetGoogleDriveActions(driveService, handlerContext, cancellationToken)
			.ConfigureAwait(false);

		// The source file must resolve before the destination folder is looked up; each missing
		// item throws its own not-found exception.
		var sourceResult = await googleDrive
			.FindUniqueFileAsync(filePath, false, cancellationToken).ConfigureAwait(false);
		var source = sourceResult?.Item2;
		if (source == null)
			throw new ServerFileNotFoundException(filePath, $"No file '{filePath}' was found.");
		var destinationDir = await googleDrive
			.FindUniqueFolderAsync(destinationFolderPath, true, cancellationToken).ConfigureAwait(false);
		if (destinationDir == null)
			throw new ServerFolderNotFoundException(destinationFolderPath,
				$"Folder '{destinationFolderPath}' not found.");
		// The copy is placed into the resolved destination folder using the full source file
		// object.
		await GoogleDriveUtil.CopyFileAsync(driveService, source, destinationDir, cancellationToken)
			.ConfigureAwait(false);
	}

	public async Task<Tuple<string, long?>> DownloadFileAsync(FileTransferHandlerContext handlerContext,
		string remoteSourceFile, Stream destinationStream, CancellationToken cancellationToken)
	{
		var driveService = GetDriveService(handlerContext);

		// Create google drive
		var googleDrive = await GetGoogleDriveActions(driveService, handlerContext, cancellationToken)
			.ConfigureAwait(false);

		var findResult =
			await googleDrive.FindUniqueFileAsync(remoteSourceFile, true, cancellationToken).ConfigureAwait(false);
		// Here the find call passes true, unlike DeleteFileAsync and CopyFileAsync; a null pair
		// means not found.
		if (findResult == null)
			throw new ServerFileNotFoundException(remoteSourceFile,
				$"File '{remoteSourceFile}' not found.");
		var (parentFolderId, file) = findResult.Value;
		// A file that Drive reports with no size is refused before any byte is written to the
		// destination stream.
		if (file.Size == null)
			throw new NullFileSizeDownloadException(
				remoteSourceFile,
				file);
		long writtenBytes;
		try
		{
			// The content is fetched by the id from GetTargetId, not by file.Id, and the count
			// returned is the number of bytes written to the stream.
			writtenBytes = await GoogleDriveUtil.DownloadFileAsync(driveService, file.GetTargetId(),
				destinationStream, cancellationToken).ConfigureAwait(false);
		}
		catch (Google.GoogleApiException e)
		{
			throw new GoogleRequestException($"Reading file '{remoteSourceFile}' impossible.", e, false);
		}

		// Returns the parent folder id together with the bytes written.
		return Tuple.Create(parentFolderId, (long?)writtenBytes);
	}

	public async Task UploadFileAsync(FileTransferHandlerContext handlerContext, Stream sourceStream,
		string destinationPath, CancellationToken cancellationToken, bool overwriteIfExists)
	{
		// For "a/b/report.pdf" this gives folder "a/b", name "report.pdf" and, from the extension,
		// MIME type "application/pdf". Unknown extensions fall back to MimeKit's default type.
		var (parentFolderPath, fileName) = NixBasedPathUtil.SplitPath(destinationPath);
		var mimeType = MimeTypes.GetMimeType(fileName);
		var driveService = GetDriveService(handlerContext);

		// Create google drive
		var googleDrive = await GetGoogleDriveActions(driveService, handlerContext, cancellationToken)
			.ConfigureAwait(false);

		var (folder, file) = await googleDrive
			.FindUniqueFileOrFileShortcutWithParentFolderAsync(destinationPath, cancellationToken)
			.ConfigureAwait(false);

		// The parent must exist and be a folder or a folder shortcut; otherwise the upload stops
		// before any change is made.
		if (folder is not { } || !folder.IsFolderOrFolderShortcut())
			throw new ServerFolderNotFoundException(parentFolderPath,
				$"Cannot find folder '{parentFolderPath}' on google drive.");

		// Without overwriteIfExists an existing file is an error. With it, the old file is trashed
		// first and a new file is created afterwards, so if creation fails the old file remains in
		// the trash.
		if (file is { })
		{
			// File exists
			if (!overwriteIfExists)
				throw new FileTransferException($"File '{destinationPath}' already exists.");

			try
			{
				await GoogleDriveUtil.MarkFileTrashedAsync(driveService, file.Id, cancellationToken)
					.ConfigureAwait(false);
			}
			catch (Google.GoogleApiException e)
			{
				throw new GoogleRequestException(
					$"Cannot delete file '{destinationPath}', it is required to overwrite it.", e, false);
			}
		}

		try
		{
			// The new file goes into the folder id from GetTargetId, so a folder-shortcut parent
			// receives it in its target.
			await GoogleDriveUtil.CreateFileAsync(driveService, folder.GetTargetId(), fileName,
				mimeType, sourceStream, cancellationToken).ConfigureAwait(false);
		}
		catch (Google.GoogleApiException e)
		{
			throw new GoogleRequestException($"Cannot create file '{destinationPath}'.", e, false);
		}
	}

	public async Task RenameFileAsync(FileTransferHandlerContext handlerContext, string oldPath, string newPath,
		CancellationToken cancellationToken)
	{
		NixBasedPathUtil.SplitPath(oldPath);
		// The new folder path is used only in the error message; the new file name is what Drive
		// receives.
		var (newFolderPath, newFileName) = NixBasedPathUtil.SplitPath(newPath);
		var driveService = GetDriveService(handlerContext);

		// Create google drive
		var googleDrive = await GetGoogleDriveActions(driveService, handlerContext, cancellationToken)
			.ConfigureAwait(false);

		// Both paths are looked up before any check, so the error order is: missing source, then
		// existing target, then missing target folder.
		var (oldFolder, oldFile) = await googleDrive
			.FindUniqueFileOrFileShortcutWithParentFolderAsync(oldPath, cancellationToken).ConfigureAwait(false);

		var (newFolder, fileAfterRename) = await googleDrive
			.FindUniqueFileOrFileShortcutWithParentFolderAsync(newPath, cancellationToken).ConfigureAwait(false);

		if (oldFile == null)
			throw new ServerFileNotFoundException(oldPath, $"Source file '{oldPath}' not found.");

		if (fileAfterRename is { })
		{
			throw new FileTransferException(
				$"Cannot rename source file '{oldPath}' with target file '{newPath}' because target file also exists.");
		}

		if (newFolder is null)
		{
			var newFolderFullPath = newFolderPath;
			throw new ServerFolderNotFoundException(newFolderFullPath,
				$"Cannot rename source file '{oldPath}' with target file '{newPath}' because target folder does not exist.");
		}

		try
		{
			// The same parent id means a rename only. For example, "/a/x.txt" to "/a/y.txt" is
			// renamed, while "/a/x.txt" to "/b/x.txt" is moved from the old parent to the new one
			// under the new name.
			if (oldFolder.Id == newFolder.Id)
				await GoogleDriveUtil.RenameFileAsync(driveService, oldFile.Id, newFileName, cancellationToken)
					.ConfigureAwait(false);
			else
			{
				await GoogleDriveUtil.MoveFileAsync(driveService, oldFile.Id, newFileName, oldFolder.Id, newFolder.Id,
					cancellationToken).ConfigureAwait(false);
			}
		}
		catch (Google.GoogleApiException e)
		{
			throw new GoogleRequestException($"Cannot rename file '{oldPath}'.", e, false);
		}
	}

	public async Task DeleteFolderAsync(FileTransferHandlerContext handlerContext, string remoteFolderPath,
		CancellationToken cancellationToken)
	{
		var driveService = GetDriveService(handlerContext);

		// Create google drive
		var googleDrive = await GetGoogleDriveActions(driveService, handlerContext, cancellationToken)
			.ConfigureAwait(false);

		var folder = await googleDrive
			.FindUniqueFolderAsync(remoteFolderPath, true, cancellationToken).ConfigureAwait(false);
		// A missing folder throws before any trash call is made.
		if (folder == null)
			throw new ServerFolderNotFoundException(remoteFolderPath, $"Folder '{remoteFolderPath}' not found.");
		try
		{
			// Like files, folders are trashed rather than deleted permanently.
			await GoogleDriveUtil.MarkFileTrashedAsync(driveService, folder.Id, cancellationToken)
				.ConfigureAwait(false);
		}
		catch (Google.GoogleApiException e)
		{
			throw new GoogleRequestException($"Cannot delete folder '{remoteFolderPath}'.", e, false);
		}
	}

	public async Task CreateFolderAsync(FileTransferHandlerContext handlerContext, string targetFolderPath,
		CancellationToken cancellationToken)
	{
		var driveService = GetDriveService(handlerContext);

		// Create google drive
		var googleDrive = await GetGoogleDriveActions(driveService, handlerContext, cancellationToken)
			.ConfigureAwait(false);

		// For "/a/b/new" the name is "new" and the parent is "/a/b". The parent must already
		// exist, because no intermediate folders are created, and a missing parent throws
		// ServerFileNotFoundException.
		var newFolderName = NixBasedPathUtil.GetFileNameWithExtension(targetFolderPath);
		var parentFolderPath = NixBasedPathUtil.GetParentFolderPath(targetFolderPath);
		var parentFolder = await googleDrive
			.FindUniqueFolderAsync(parentFolderPath, true, cancellationToken).ConfigureAwait(false);

		if (parentFolder is null)
		{
			throw new ServerFileNotFoundException(targetFolderPath,
				$"Parent folder for the target path '{targetFolderPath}' cannot be created.");
		}

		try
		{
			// No check for an existing folder with the same name is made before the folder is
			// created under the parent id.
			await GoogleDriveUtil.CreateFolderAsync(driveService, parentFolder.Id, newFolderName, cancellationToken)
				.ConfigureAwait(false);
		}
		catch (Google.GoogleApiException e)
		{
			throw new GoogleRequestException(
				$"Folder '{targetFolderPath}' cannot be created. Check that the user has permissions to create folders at the location.",
				e, false);
		}
	}

	public async Task RenameFolderAsync(FileTransferHandlerContext handlerContext, string oldPath, string newPath,
		CancellationToken cancellationToken)
	{
		var driveService = GetDriveService(handlerContext);

		// Create google drive
		var googleDrive = await GetGoogleDriveActions(driveService, handlerContext, cancellationToken)
			.ConfigureAwait(false);

		// Only the last segment of newPath is used, and it is applied as the folder's new name
		// through the same rename call used for files.
		var newFolderName = NixBasedPathUtil.GetFileNameWithExtension(newPath);
		var sourceFolder = await googleDrive
			.FindUniqueFolderAsync(oldPath, true, cancellationToken).ConfigureAwait(false);
		if (sourceFolder == null)
			throw new ServerFolderNotFoundException(oldPath, $"Source folder '{oldPath}' not found.");

		// Errors from this call are not wrapped in GoogleRequestException the way the other
		// operations wrap theirs.
		await GoogleDriveUtil.RenameFileAsync(driveService, sourceFolder.Id, newFolderName, cancellationToken)
			.ConfigureAwait(false);
	}
}
