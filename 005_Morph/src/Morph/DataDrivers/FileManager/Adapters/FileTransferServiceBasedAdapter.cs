/*
 * Carries out file-manager operations (download, upload, delete, folder create, rename, copy and
 * delete, listing, file rename) by delegating each one to a FileTransferClient that a subclass
 * builds. The client sits behind one lazy wrapper, so every operation and every path lookup shares
 * the same instance. Each operation awaits that client, gets a command context from
 * CreateFileTransferContext, and turns names into remote paths: the base class resolves them
 * first, then the client's Prepare methods format them. Per-file batches report progress and pass
 * an existence predicate to CheckForConflictsInteractive, then act on the resolution: continue,
 * return, throw, or upload under a free name. Dispose releases the client only if it was created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileManager.Conflicts;
using Morph.DataDrivers.FileManager.Locations;
using Morph.DataDrivers.FileTransfer.Exceptions;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataDrivers.FileTransfer.Service;
using Morph.DataDrivers.FileTransfer.SessionPool;

namespace Morph.DataDrivers.FileManager.Adapters;

/// <summary>
/// Subclasses supply the client through CreateFileTransferClientAsync and may override the command
/// context and how a downloaded file's local name is derived.
/// </summary>
public abstract class FileTransferServiceBasedAdapter : FileManagerAdapter
{
	/// <summary>
	/// Every operation awaits this one instance, and so do GetRemoteFilePath and
	/// GetRemoteFolderPath, so even resolving a path brings the client into existence.
	/// </summary>
	private readonly AsyncLazy<FileTransferClient> fileTransferClientAsync;

	/// <summary>
	/// Stored only so subclasses can reach it through FileSessionPool; nothing in this class uses
	/// it or disposes it.
	/// </summary>
	private readonly IFileSessionPool fileSessionPool;

	/// <summary>
	/// Set only once a created client has been disposed.
	/// </summary>
	private bool disposed;

	protected FileTransferServiceBasedAdapter(FileTask task, Location location, IFileSessionPool fileSessionPool)
		: base(task, location)
	{
		this.fileSessionPool = fileSessionPool;
		// The abstract factory is passed as a lambda, so the constructor itself never calls it.
		fileTransferClientAsync = new AsyncLazy<FileTransferClient>(async () => await CreateFileTransferClientAsync());
	}

	protected IFileSessionPool FileSessionPool => fileSessionPool;

	/// <summary>
	/// Reached only through fileTransferClientAsync, never called directly by the operations.
	/// </summary>
	protected abstract Task<FileTransferClient> CreateFileTransferClientAsync();

	/// <summary>
	/// Streams one remote file into targetStream, reporting progress as 0 of 1 before the transfer
	/// starts; no conflict check is made because nothing is written locally by name.
	/// </summary>
	protected override async Task DownloadFileStreamCore(string remoteFileName, Stream targetStream)
	{
		FileTransferClient fileTransferClient = await fileTransferClientAsync;
		FileTransferCommandContextBase fileTransferContext = await CreateFileTransferContext();
		NotifyDownloadFileProgress(remoteFileName, 0, 1);
		string remoteFilePath = await GetRemoteFilePath(remoteFileName);
		Tuple<string, long?> tuple = await fileTransferClient.StreamFileAsync(fileTransferContext, remoteFilePath, targetStream, base.Cancellation);
		// The name comes back from the client, which may differ from remoteFileName, and it is
		// what the initiator records.
		string streamedFileName = tuple.Item1;
		long? bytesRead = tuple.Item2;
		// A non-null Initiator must implement IHasFileTaskStatus, since it is cast without a
		// check.
		if (base.Initiator != null)
		{
			((IHasFileTaskStatus)base.Initiator).SetFileNames(new string[1] { streamedFileName });
			// The byte count is recorded only when the client reported one.
			if (bytesRead.HasValue)
			{
				((IHasFileTaskStatus)base.Initiator).SetBytesTransferred(bytesRead.Value);
			}
		}
	}

	/// <summary>
	/// Runs two conflict checks per file, a local file already present and then the remote file
	/// missing, before downloading into localDestinationFolder. Only the first check carries the
	/// caller's predefined resolution from onDownloadedFileExists.
	/// </summary>
	protected override async Task DownloadFilesCore(string[] remoteFilenames, OnDownloadedFileExists onDownloadedFileExists, string localDestinationFolder)
	{
		FileTransferClient fileTransferClient = await fileTransferClientAsync;
		FileTransferCommandContextBase fileTransferContext = await CreateFileTransferContext();
		for (int i = 0; i < remoteFilenames.Length; i++)
		{
			string remoteFileName = remoteFilenames[i];
			string remoteFilePath = await GetRemoteFilePath(remoteFileName);
			// The index is zero-based, so a batch of three reports 0/3, 1/3 and 2/3, each before
			// its file is transferred.
			NotifyDownloadFileProgress(remoteFileName, i, remoteFilenames.Length);
			FileTaskConflict conflict = new FileTaskConflict(FileTaskConflictType.DownloadedFileExistsAlready, GetDownloadedFileExistsMessage(remoteFileName), new FileTaskChoice[3]
			{
				FileTaskChoice.Overwrite,
				FileTaskChoice.Skip,
				FileTaskChoice.Abort
			}).WithPredefinedResolution(onDownloadedFileExists);
			// Skip moves on to the next file. Abort ends the whole batch without an exception, so
			// files already downloaded stay in place. Fail throws. Any other resolution falls
			// through to the next check.
			switch (await CheckForConflictsInteractive(IsLocalFileMissingAsync, conflict))
			{
			case FileTaskConflictResolution.Fail:
				throw new IOException(GetDownloadedFileExistsMessage(remoteFileName));
			case FileTaskConflictResolution.Skip:
				continue;
			case FileTaskConflictResolution.Abort:
				return;
			}
			// Only Skip and Abort are acted on here. Any other resolution, Fail included, goes on
			// to the download.
			switch (await CheckForConflictsInteractive(DoesRemoteFileExistAsync, new FileTaskConflict(FileTaskConflictType.DownloadedFileMissing, GetDownloadedFileMissingMessage(remoteFileName), new FileTaskChoice[2]
			{
				FileTaskChoice.Ignore,
				FileTaskChoice.Abort
			})))
			{
			case FileTaskConflictResolution.Skip:
				continue;
			case FileTaskConflictResolution.Abort:
				return;
			}
			// Overwrite is safe to pass because an existing local file was already dealt with by
			// the first conflict check.
			await fileTransferClient.DownloadFileAsync(fileTransferContext, remoteFilePath, localDestinationFolder, FileExistsOption.Overwrite, base.Cancellation);
			// A local function declared inside the loop, so it captures this iteration's
			// remoteFileName. It returns true, meaning no conflict, when the file is absent.
			Task<bool> IsLocalFileMissingAsync(CancellationToken cancellation)
			{
				// The client is given only the folder, so this check looks for the name
				// GuessLocalFileName derives; that name must match what the client writes, or the
				// check looks at the wrong file.
				return Task.FromResult(!File.Exists(Path.Combine(localDestinationFolder, GuessLocalFileName(remoteFileName))));
			}
			async Task<bool> DoesRemoteFileExistAsync(CancellationToken cancellation)
			{
				// A null answer (existence unknown) counts as present, so an unknown state raises
				// no missing-file conflict and the download is attempted.
				return (await fileTransferClient.FileExistsAsync(fileTransferContext, remoteFilePath, cancellation)) ?? true;
			}
		}
	}

	/// <summary>
	/// Called afresh in every operation; the default is the shared DefaultContext, and subclasses
	/// override it to supply their own.
	/// </summary>
	protected virtual Task<FileTransferCommandContextBase> CreateFileTransferContext()
	{
		return Task.FromResult(FileTransferCommandContextBase.DefaultContext);
	}

	/// <summary>
	/// Used only by the download existence check, so an override must mirror how the client names
	/// downloaded files.
	/// </summary>
	protected virtual string GuessLocalFileName(string remoteFileName)
	{
		return ContractsUtil.SanitizeNameForFileSystem(NixBasedPathUtil.GetFileNameWithExtension(remoteFileName), null);
	}

	/// <summary>
	/// Downloads a whole folder with no progress or interactive conflict step; the folder-exists
	/// choice is handed straight to the client.
	/// </summary>
	protected override async Task DownloadFolderCore(ILocation sourceLocation, string localDestinationFolder, string sourceFolderName, OnDownloadedFolderExists onDownloadedFolderExists)
	{
		FileTransferClient fileTransferClient = await fileTransferClientAsync;
		FileTransferCommandContextBase fileTransferContext = await CreateFileTransferContext();
		// Built from the location's raw path, without GetRemoteFolderPath or the client's Prepare
		// step that the file operations use.
		string sourceFolderPath = NixBasedPathUtil.Combine(sourceLocation.Path, sourceFolderName);
		// Any value other than Overwrite or CopyMissingFiles throws ArgumentOutOfRangeException
		// while the arguments are evaluated, after the client exists but before any transfer
		// starts.
		await fileTransferClient.DownloadFolderAsync(fileTransferContext, localDestinationFolder, sourceFolderPath, onDownloadedFolderExists switch
		{
			OnDownloadedFolderExists.Overwrite => DownloadFolderExistsOption.Overwrite, 
			OnDownloadedFolderExists.CopyMissingFiles => DownloadFolderExistsOption.CopyMissingFiles, 
			_ => throw new ArgumentOutOfRangeException("onDownloadedFolderExists", onDownloadedFolderExists, null), 
		}, base.Cancellation);
	}

	/// <summary>
	/// Deletes each named remote file, asking first when the file seems missing.
	/// onDeletedFileNotFound supplies the predefined answer.
	/// </summary>
	protected override async Task DeleteFilesCore(string[] remoteFileNames, OnDeletedFileNotFound onDeletedFileNotFound)
	{
		FileTransferClient fileTransferClient = await fileTransferClientAsync;
		FileTransferCommandContextBase fileTransferContext = await CreateFileTransferContext();
		for (int i = 0; i < remoteFileNames.Length; i++)
		{
			string fileName = remoteFileNames[i];
			// Despite its name this holds the prepared full remote path; fileName, the bare name,
			// is what progress and messages use.
			string remoteFileName = await GetRemoteFilePath(fileName);
			NotifyDeleteFileProgress(fileName, i, remoteFileNames.Length);
			FileTaskConflictResolution fileTaskConflictResolution = await CheckForConflictsInteractive(DoesDeleteTargetExistAsync, new FileTaskConflict(FileTaskConflictType.DeletedFileMissing, GetDeletedFileMissingMessage(fileName), new FileTaskChoice[2]
			{
				FileTaskChoice.Ignore,
				FileTaskChoice.Abort
			}).WithPredefinedResolution(onDeletedFileNotFound));
			// Abort ends the batch quietly; files deleted earlier in the loop stay deleted.
			if (fileTaskConflictResolution == FileTaskConflictResolution.Abort)
			{
				return;
			}
			if (fileTaskConflictResolution != FileTaskConflictResolution.Skip)
			{
				if (fileTaskConflictResolution == FileTaskConflictResolution.Fail)
				{
					// The exception carries the prepared full path, not the bare name.
					throw new DeletedServerFileNotFoundException(remoteFileName);
				}
				await fileTransferClient.DeleteFileAsync(fileTransferContext, remoteFileName, FileNotFoundOption.HaltProjectExecution, base.Cancellation);
			}
			async Task<bool> DoesDeleteTargetExistAsync(CancellationToken cancellation)
			{
				// A null existence answer counts as "exists", so the delete is attempted. Because
				// it uses FileNotFoundOption.HaltProjectExecution, a file that is really missing still surfaces as
				// an error there.
				return (await fileTransferClient.FileExistsAsync(fileTransferContext, remoteFileName, cancellation)) ?? true;
			}
		}
	}

	/// <summary>
	/// Uploads each local file into destinationFolder under its own file name, asking first when
	/// that name is already taken there.
	/// </summary>
	protected override async Task UploadFilesCore(string[] sourceFilePaths, OnUploadedFileExists onUploadedFileExists, string destinationFolder)
	{
		FileTransferClient fileTransferClient = await fileTransferClientAsync;
		FileTransferCommandContextBase fileTransferContext = await CreateFileTransferContext();
		for (int i = 0; i < sourceFilePaths.Length; i++)
		{
			string sourceFilePath = sourceFilePaths[i];
			// Only the local file name is kept, so "C:\in\a.txt" uploads as "a.txt" whatever
			// folder it came from.
			string remoteFileName = Path.GetFileName(sourceFilePath);
			NotifyUploadFileProgress(sourceFilePath, i, sourceFilePaths.Length);
			FileTaskConflict conflict = new FileTaskConflict(FileTaskConflictType.UploadedFileExistsAlready, GetUploadedFileExistsMessage(sourceFilePath), new FileTaskChoice[3]
			{
				FileTaskChoice.Overwrite,
				FileTaskChoice.Skip,
				FileTaskChoice.Abort
			}).WithPredefinedResolution(onUploadedFileExists);
			switch (await CheckForConflictsInteractive(IsUploadTargetMissingAsync, conflict))
			{
			case FileTaskConflictResolution.Fail:
				// The prepared folder path is used only to fill the exception.
				throw new ServerFileAlreadyExistsException(remoteFileName, fileTransferClient.PrepareRemoteFolderPath(destinationFolder));
			// Overwrite and any resolution not listed below land here and replace the remote file.
			default:
				await fileTransferClient.UploadFileAsync(fileTransferContext, sourceFilePath, destinationFolder, FileExistsOption.Overwrite, false, base.Cancellation);
				break;
			case FileTaskConflictResolution.Skip:
				break;
			case FileTaskConflictResolution.Abort:
				return;
			// Rename keeps both files: the local file is opened as a stream and sent under a name
			// FreeFileNameAsync picks with IsTakenAsync.
			case FileTaskConflictResolution.Rename:
			{
				// await using closes the local stream when this case block ends, after the upload
				// has finished.
				await using FileStream source = File.OpenRead(sourceFilePath);
				await fileTransferClient.UploadFileStreamAsync(fileTransferContext, source, await FreeFileNameAsync(remoteFileName, IsTakenAsync), destinationFolder, FileExistsOption.Overwrite, false, base.Cancellation);
				break;
			}
			}
			// Only a definite true counts as taken, so an unknown (null) answer lets a candidate
			// name through. It uses base.Cancellation because FreeFileNameAsync passes no token.
			async Task<bool> IsTakenAsync(string name) => (await fileTransferClient.FileExistsAsync(fileTransferContext, destinationFolder, name, base.Cancellation)) == true;
			async Task<bool> IsUploadTargetMissingAsync(CancellationToken cancellation)
			{
				// Negation keeps null as null, so true gives false (conflict), false gives true,
				// and null gives null ?? true = true, meaning an unknown state uploads without
				// asking.
				return !(await fileTransferClient.FileExistsAsync(fileTransferContext, destinationFolder, remoteFileName, cancellation)) ?? true;
			}
		}
	}

	/// <summary>
	/// Single-stream version of UploadFilesCore; Skip and Abort behave the same because there is no
	/// batch left to stop.
	/// </summary>
	protected override async Task UploadFileStreamCore(Stream sourceFileStream, string sourceFileName, OnUploadedFileExists onUploadedFileExists, string destinationFolder)
	{
		FileTransferClient fileTransferClient = await fileTransferClientAsync;
		FileTransferCommandContextBase fileTransferContext = await CreateFileTransferContext();
		NotifyUploadSignleFileProgress(sourceFileName);
		FileTaskConflict conflict = new FileTaskConflict(FileTaskConflictType.UploadedFileExistsAlready, GetUploadedFileExistsMessage(sourceFileName), new FileTaskChoice[3]
		{
			FileTaskChoice.Overwrite,
			FileTaskChoice.Skip,
			FileTaskChoice.Abort
		}).WithPredefinedResolution(onUploadedFileExists);
		// The switch picks which Task to await, so the default upload starts only when its arm is
		// chosen; Fail throws from inside the switch before anything is sent.
		await ((await CheckForConflictsInteractive(IsUploadFileMissingAsync, conflict)) switch
		{
			FileTaskConflictResolution.Fail => throw new ServerFileAlreadyExistsException(sourceFileName, fileTransferClient.PrepareRemoteFolderPath(destinationFolder)), 
			FileTaskConflictResolution.Skip => Task.CompletedTask, 
			FileTaskConflictResolution.Abort => Task.CompletedTask, 
			FileTaskConflictResolution.Rename => UploadUnderFreeNameAsync(), 
			_ => fileTransferClient.UploadFileStreamAsync(fileTransferContext, sourceFileStream, sourceFileName, destinationFolder, FileExistsOption.Overwrite, false, base.Cancellation), 
		});
		// Rename (KeepBoth): stored beside the file it met, under the first name the folder has free.
		async Task UploadUnderFreeNameAsync() => await fileTransferClient.UploadFileStreamAsync(fileTransferContext, sourceFileStream,
			await FreeFileNameAsync(sourceFileName, async name => (await fileTransferClient.FileExistsAsync(fileTransferContext, destinationFolder, name, base.Cancellation)) == true),
			destinationFolder, FileExistsOption.Overwrite, false, base.Cancellation);
		// Same null handling as the batch upload: unknown existence counts as missing and raises
		// no conflict.
		async Task<bool> IsUploadFileMissingAsync(CancellationToken cancellation)
		{
			return !(await fileTransferClient.FileExistsAsync(fileTransferContext, destinationFolder, sourceFileName, cancellation)) ?? true;
		}
	}

	/// <summary>
	/// Folder upload with no progress or interactive step; values other than Overwrite and
	/// CopyMissingFiles throw ArgumentOutOfRangeException before the client call.
	/// </summary>
	protected override async Task UploadFolderCore(ILocation sourceFolderLocation, string sourceFolderPath, OnUploadedFolderExists onUploadedFolderExists)
	{
		FileTransferClient fileTransferClient = await fileTransferClientAsync;
		FileTransferCommandContextBase fileTransferContext = await CreateFileTransferContext();
		await fileTransferClient.UploadFolderAsync(fileTransferContext, sourceFolderPath, sourceFolderLocation.Path, onUploadedFolderExists switch
		{
			OnUploadedFolderExists.Overwrite => UploadFolderExistsOption.Overwrite, 
			OnUploadedFolderExists.CopyMissingFiles => UploadFolderExistsOption.CopyMissingFiles, 
			_ => throw new ArgumentOutOfRangeException("onUploadedFolderExists", onUploadedFolderExists, null), 
		}, base.Cancellation);
	}

	/// <summary>
	/// Creation passes FailDoNothingOption.Fail, while the folder delete and rename below pass the
	/// None options.
	/// </summary>
	protected override async Task CreateFolderCore(string folderName)
	{
		FileTransferClient fileTransferClient = await fileTransferClientAsync;
		FileTransferCommandContextBase fileTransferContext = await CreateFileTransferContext();
		NotifyCreateFolderProgress(folderName);
		string remoteFolderPath = await GetRemoteFolderPath(folderName);
		await fileTransferClient.CreateFolderAsync(fileTransferContext, remoteFolderPath, FailDoNothingOption.Fail, base.Cancellation);
	}

	/// <summary>
	/// Reports progress with the bare name, then resolves and prepares the full remote path for the
	/// client.
	/// </summary>
	protected override async Task DeleteFolderCore(string folderName)
	{
		FileTransferClient fileTransferClient = await fileTransferClientAsync;
		FileTransferCommandContextBase fileTransferContext = await CreateFileTransferContext();
		NotifyDeleteFolderProgress(folderName);
		string remoteFolderPath = await GetRemoteFolderPath(folderName);
		await fileTransferClient.DeleteFolderAsync(fileTransferContext, remoteFolderPath, FolderNotFoundOption.None, base.Cancellation);
	}

	/// <summary>
	/// Both names go through the same folder resolution, so the rename stays relative to the
	/// adapter's location.
	/// </summary>
	protected override async Task RenameFolderCore(string oldFolderName, string newFolderName)
	{
		FileTransferClient fileTransferClient = await fileTransferClientAsync;
		NotifyRenameFolderProgress(oldFolderName, newFolderName);
		FileTransferCommandContextBase fileTransferContext = await CreateFileTransferContext();
		string remoteOldFolderPath = await GetRemoteFolderPath(oldFolderName);
		string remoteNewFolderPath = await GetRemoteFolderPath(newFolderName);
		await fileTransferClient.RenameFolderAsync(fileTransferContext, remoteOldFolderPath, remoteNewFolderPath, FolderNotFoundOption.None, FolderConflictOption.None, base.Cancellation);
	}

	/// <summary>
	/// Only the source goes through GetRemoteFolderPath; the destination location's path is passed
	/// to the client unchanged.
	/// </summary>
	protected override async Task CopyFolderMatchingCore(ILocation destinationFolderLocation, string sourceFolderPath, OnCopiedFileExists copyFolderExistOption)
	{
		string destinationFolder = destinationFolderLocation.Path;
		FileTransferClient fileTransferClient = await fileTransferClientAsync;
		FileTransferCommandContextBase fileTransferContext = await CreateFileTransferContext();
		string remoteSourceFolderPath = await GetRemoteFolderPath(sourceFolderPath);
		// Skip keeps the existing files and copies the missing ones; Ask has no case of its own
		// in the copy option, so an existing destination folder is reported as a conflict (Fail).
		CopyFolderExistsOption copyOption = copyFolderExistOption switch
		{
			OnCopiedFileExists.Overwrite => CopyFolderExistsOption.Overwrite, 
			OnCopiedFileExists.Skip => CopyFolderExistsOption.CopyMissingFiles, 
			OnCopiedFileExists.Ask => CopyFolderExistsOption.Fail, 
			_ => throw new ArgumentOutOfRangeException("copyFolderExistOption", copyFolderExistOption, null), 
		};
		// Progress is reported with the prepared remote path rather than the name the caller gave.
		NotifyCopyFolderProgress(remoteSourceFolderPath);
		await fileTransferClient.CopyFolderAsync(fileTransferContext, remoteSourceFolderPath, destinationFolder, copyOption, base.Cancellation);
	}

	/// <summary>
	/// Lists base.SourceLocation.Path exactly as stored, after the capability check has passed.
	/// </summary>
	protected override async Task<ListCloudFilesResult> ListCore()
	{
		await EnsureCapability(FileManagerCapability.ListFilesAndFolders, base.Cancellation);
		FileTransferClient fileTransferClient = await fileTransferClientAsync;
		FileTransferCommandContextBase fileTransferCommandContextBase = await CreateFileTransferContext();
		return await fileTransferClient.ListFilesAndFoldersAsync(fileTransferCommandContextBase, base.SourceLocation.Path, base.Cancellation);
	}

	/// <summary>
	/// Both names are resolved the same way; an existing target is passed to the client as
	/// HaltProjectExecution.
	/// </summary>
	protected override async Task RenameFileCore(string oldFileName, string newFileName)
	{
		await EnsureCapability(FileManagerCapability.RenameFile, base.Cancellation);
		FileTransferClient fileTransferClient = await fileTransferClientAsync;
		FileTransferCommandContextBase fileTransferContext = await CreateFileTransferContext();
		string remoteOldFilePath = await GetRemoteFilePath(oldFileName);
		string remoteNewFilePath = await GetRemoteFilePath(newFileName);
		await fileTransferClient.RenameFileAsync(fileTransferContext, remoteOldFilePath, remoteNewFilePath, FileNotFoundOption.None, FileExistsOption.HaltProjectExecution, base.Cancellation);
	}

	/// <summary>
	/// Adds CopyFolderMatching to the base set, then keeps only what the client also reports.
	/// Example: base {ListFilesAndFolders, RenameFile} plus CopyFolderMatching against client
	/// {ListFilesAndFolders, CopyFolderMatching} yields {ListFilesAndFolders, CopyFolderMatching}.
	/// </summary>
	public override async Task<ISet<FileManagerCapability>> GetCapabilities(CancellationToken cancellationToken)
	{
		ISet<FileManagerCapability> super = await base.GetCapabilities(cancellationToken);
		super.Add(FileManagerCapability.CopyFolderMatching);
		FileTransferClient fileTransferClient = await fileTransferClientAsync;
		FileTransferCommandContextBase fileTransferContext = await CreateFileTransferContext();
		return super.Intersect(await fileTransferClient.GetCapabilities(fileTransferContext, cancellationToken)).ToHashSet();
	}

	/// <summary>
	/// Two stages: the base class places the name within the adapter's location, then the client
	/// formats it for its own protocol. Every file operation here gets its paths this way.
	/// </summary>
	protected override async Task<string> GetRemoteFilePath(string remoteFilename)
	{
		string fileName = await base.GetRemoteFilePath(remoteFilename);
		return (await fileTransferClientAsync).PrepareRemoteFilePath(fileName);
	}

	/// <summary>
	/// Same two-stage resolution as GetRemoteFilePath, ending in the client's folder formatting.
	/// </summary>
	protected override async Task<string> GetRemoteFolderPath(string remoteFolderName)
	{
		string folder = await base.GetRemoteFolderPath(remoteFolderName);
		return (await fileTransferClientAsync).PrepareRemoteFolderPath(folder);
	}

	/// <summary>
	/// Disposes only the lazy wrapper's value and does not call base.Dispose or touch
	/// fileSessionPool. If the client was never created, nothing happens and the flag stays false,
	/// so a later call after creation still disposes it.
	/// </summary>
	public override void Dispose()
	{
		if (!disposed)
		{
			if (fileTransferClientAsync.IsValueCreated)
			{
				fileTransferClientAsync.Value.Dispose();
				disposed = true;
			}
		}
	}
}
