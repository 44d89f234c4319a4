/*
 * Adapts a Dropbox connector to the generic file-transfer handler contracts, so transfer commands
 * can list, download, upload, copy, rename and delete remote items. GetOrOpenSession asks the
 * shared session pool for a session keyed by the connector id and auth version, and builds a
 * DropboxDriver wrapped in a DropboxFileTransferSession only when the pool calls the factory. Each
 * operation then takes that driver back out of the handler context through GetDropboxSession,
 * normalises its path arguments and delegates to the driver. Dropbox 409 responses on delete
 * become not-found exceptions.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Dropbox;
using Morph.DataDrivers.FileTransfer.Exceptions;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataDrivers.FileTransfer.SessionPool;

namespace Morph.DataDrivers.FileTransfer.Handlers;
public sealed class DropboxFileTransferHandler : FileTransferHandlerBase, ICanCheckIsRemoteFileExists, ICanListFilesAsync, ICanDownloadFileStreamAsync, ICanUploadFileStreamAsync, ICanDeleteFileAsync,
       ICanDeleteListOfFiles, ICanCreateFolder, ICanDeleteFolder, ICanRenameFolder, ICanCopyFile, ICanCheckIsRemoteFolderExists
{
	private readonly DropboxDataConnector _connector;

	public DropboxFileTransferHandler(DropboxDataConnector connector, IFileSessionPool sessionPool) : base(sessionPool)
	{
		_connector = connector;
	}

	public override bool ExplicitlyCheckEntityType => true;

	public override async Task<FileTransferSession> GetOrOpenSession(FileTransferCommandContextBase commandContext, CancellationToken cancellationToken)
	{
		return await SessionPool.GetOrOpenSession(_connector.Id.ToString(), _connector.AuthVersion, string.Empty, commandContext, CreateSessionAsync, cancellationToken);

		// Factory handed to the pool. It does no asynchronous work and returns an already
		// completed task.
		Task<FileTransferSession> CreateSessionAsync(FileTransferCommandContextBase fileTransferCommand, CancellationToken innerCancellationToken)
		{
			var driver = new DropboxDriver(_connector, SessionPool);

			// If wrapping the driver throws, the driver is disposed before the exception is
			// rethrown, so the failed attempt does not keep it alive.
			try
			{
				return Task.FromResult<FileTransferSession>(new DropboxFileTransferSession(driver));
			}
			catch (Exception)
			{
				driver.Dispose();
				throw;
			}
		}
	}


	public async Task<ListCloudFilesResult> ListFilesAsync(FileTransferHandlerContext context, BrowseEntityTypes entityTypes, string path, CancellationToken cancellationToken, bool listRecursively = false)
	{
		var session = GetDropboxSession(context);

		// Only the exact string "/" is mapped to the empty root path. The returned result.Path
		// then also reports the empty string, not "/".
		if (path == "/")
		{
			path = string.Empty;
		}

		var items = await session.Explore(path, cancellationToken, listRecursively);

		var result = new ListCloudFilesResult
		{
			Path = path
		};

		// The two flags are tested independently. If a flag is not set, the matching list is never
		// assigned, and items whose Tag is neither "folder" nor "file" are dropped in every case.
		if ((entityTypes & BrowseEntityTypes.Folders) == BrowseEntityTypes.Folders)
		{
			result.Folders = items
				.Where(a => a.Tag == "folder")
				.Select(a =>
					new CloudFolderInfo
					{
						Name = a.Name,
						Path = a.Path,
						Id = a.Id,
						IsHidden = false,
						LastModified = a.LastModified?.ToLocalTime() ?? default
					})
				.ToList();
		}

		if ((entityTypes & BrowseEntityTypes.Files) == BrowseEntityTypes.Files)
		{
			// A file with no ClientModified or LastModified aborts the whole listing with
			// SystemFailureException, while folders fall back to a default LastModified. A missing
			// Size is reported as 0 bytes, and all times are converted to local time.
			result.Files = items
				.Where(a => a.Tag == "file")
				.Select(a =>
					new CloudFileInfo
					{
						Created = a.ClientModified?.ToLocalTime() ?? throw new SystemFailureException("Cloud returned Item as File with ClientModified==null"),
						Extension = NixBasedPathUtil.GetFileExtension(a.Name),
						NameWithoutExtension = NixBasedPathUtil.GetFileNameWithoutExtension(a.Name, NixBasedPathUtil.GetFileExtension(a.Name)),
						Name = a.Name,
						Id = a.Id,
						Path = a.Path,
						IsHidden = false,
						LastModified = a.LastModified?.ToLocalTime() ?? throw new SystemFailureException("Cloud returned Item as File with LastModified==null"),
						FileSizeBytes = a.Size ?? 0
					})
				.ToList();
		}

		return result;
	}

	public async Task<Tuple<string, long?>> DownloadFileAsync(FileTransferHandlerContext context, string remoteSourceFile, Stream destinationStream, CancellationToken cancellationToken)
		=> await GetDropboxSession(context).DownloadFileToStream(PrepareRemoteFilePath(remoteSourceFile), destinationStream, cancellationToken);

	/// <summary>
	/// Shares its driver call with IsRemoteFolderExists and differs only in the final flag. Both
	/// build the path with PrepareRemoteFolderPath.
	/// </summary>
	public async Task<bool> IsRemoteFileExists(FileTransferHandlerContext handlerContext, string remoteFilePath, CancellationToken cancellationToken)
		=> await GetDropboxSession(handlerContext).CheckFileOrFolderExists(PrepareRemoteFolderPath(remoteFilePath), cancellationToken, true);

	public async Task<bool> IsRemoteFolderExists(FileTransferHandlerContext fileTransferHandlerContext, string remoteFolderPath, CancellationToken cancellationToken)
		=> await GetDropboxSession(fileTransferHandlerContext).CheckFileOrFolderExists(PrepareRemoteFolderPath(remoteFolderPath), cancellationToken, false);

	public async Task UploadFileAsync(FileTransferHandlerContext context, Stream sourceStream, string destinationPath, CancellationToken cancellationToken, bool overwriteIfExists)
		=> await GetDropboxSession(context).UploadStream(sourceStream, PrepareRemoteFolderPath(destinationPath), overwriteIfExists, cancellationToken);

	public async Task DeleteFileAsync(FileTransferHandlerContext handlerContext, string remoteFilePath, CancellationToken cancellationToken)
	{
		try
		{
			await GetDropboxSession(handlerContext).DeleteFile(PrepareRemoteFilePath(remoteFilePath), cancellationToken);
		}
		catch (Integrators.ApiException ex) when (ex.Code == 409)
		{
			throw new ServerFileNotFoundException(remoteFilePath, $"Source path {remoteFilePath} does not exist or already was deleted.");
		}
	}

	/// <summary>
	/// Both paths go to the driver exactly as given, without either PrepareRemote method, so
	/// callers must supply them already in the form the driver expects.
	/// </summary>
	public async Task CopyFileAsync(FileTransferHandlerContext handlerContext, string filePath, string destinationFolderPath, CancellationToken cancellationToken)
		=> await GetDropboxSession(handlerContext).CopyFile(filePath, destinationFolderPath, cancellationToken);

	public async Task CreateFolderAsync(FileTransferHandlerContext handlerContext, string newFolderPath, CancellationToken cancellationToken)
		=> await GetDropboxSession(handlerContext).CreateFolder(PrepareRemoteFolderPath(newFolderPath), cancellationToken);

	public async Task DeleteFolderAsync(FileTransferHandlerContext handlerContext, string remoteFolderPath, CancellationToken cancellationToken)
	{
		try
		{
			// Folders are removed through the same DeleteFile call as files. Only the path
			// preparation and the exception type raised on 409 differ.
			await GetDropboxSession(handlerContext).DeleteFile(PrepareRemoteFolderPath(remoteFolderPath), cancellationToken);
		}
		catch (Integrators.ApiException ex) when (ex.Code == 409)
		{
			throw new ServerFolderNotFoundException(remoteFolderPath, $"Source path {remoteFolderPath} does not exist or already was deleted.");
		}
	}

	public async Task RenameFolderAsync(FileTransferHandlerContext handlerContext, string oldPath, string newPath, CancellationToken cancellationToken)
		=> await GetDropboxSession(handlerContext).RenameFolder(PrepareRemoteFolderPath(oldPath), PrepareRemoteFolderPath(newPath), cancellationToken);

	/// <summary>
	/// Differs from PrepareRemoteFolderPath only in the last PreparePath argument.
	/// </summary>
	public override string PrepareRemoteFilePath(string input) =>
		NixBasedPathUtil.PreparePath(input, false, true, false);

	public override string PrepareRemoteFolderPath(string input) =>
		NixBasedPathUtil.PreparePath(input, false, true, true);
	public override string PathCombine(string folder, string fileName)
	{
		// Null, empty or whitespace-only names are rejected before any path work is done.
		if (string.IsNullOrWhiteSpace(fileName))
		{
			throw new ArgumentException("File name cannot be null or empty", nameof(fileName));
		}

		// Strips slashes and backslashes from both ends of the name. For example, "/report.csv/"
		// becomes "report.csv", so the separator between folder and name is left to the prepared
		// folder string.
		fileName = fileName.Trim('/', '\\');

		return NixBasedPathUtil.PreparePath(folder, true, false, true) + fileName;
	}

	private DropboxDriver GetDropboxSession(FileTransferHandlerContext context)
	{
		// Refuses to hand out the driver once a close has been requested on the session, so a
		// session being torn down is not reused.
		if (context.Session.IsSessionCloseRequested == false)
		{
			var session = context.Session.GetSession<DropboxDriver>();
			// A null result means the context's session did not hold a DropboxDriver.
			if (session == null)
			{
				throw new Exception($"Internal error: {nameof(DropboxFileTransferHandler)} didn't receive a valid instance of {nameof(DropboxDriver)}");
			}

			return session;
		}

		throw new Exception($"The session is no longer valid, possibly Explore Area was accessed at the same time");
	}
}
