using Morph.CSContracts;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileManager.Conflicts;
using Morph.DataDrivers.FileManager.Locations;
using Morph.DataDrivers.FileManager.Progress;
using Morph.DataDrivers.FileTransfer.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Localization;

namespace Morph.DataDrivers.FileManager.Adapters;

/// <summary>
/// Common protocol for file transfer operations.
/// </summary>
public abstract class FileManagerAdapter: IDisposable, IFileManagerAdapter
{
    /// <summary>
    /// The adapter never assigns this after construction; every public operation reads its State
    /// and Path, so a null location makes them throw NullReferenceException.
    /// </summary>
    private readonly Location sourceLocation;
    
    /// <summary>
    /// The file transfer task that spawned this protocol instance.
    /// </summary>
    protected readonly FileTask Initiator;
    
    /// <summary>
    /// Source location.
    /// </summary>
    protected Location SourceLocation => sourceLocation;
    
    /// <summary>
    /// Cancellation token of the file task that spawned this protocol operation.
    /// </summary>
    protected CancellationToken Cancellation => Initiator?.Cancellation?.Token ?? CancellationToken.None;

    /// <summary>
    /// Downloads files from the source to a local folder.
    /// </summary>
    /// <param name="remoteFilenames">File names, no path, relative to current host and folder</param>
    /// <param name="onDownloadedFileExists">Action to take when the download destination already exists</param>
    /// <param name="localDestinationFolder">Destination folder on the local filesystem</param>
    /// <returns></returns>
    public virtual async Task DownloadFiles(string[] remoteFilenames, OnDownloadedFileExists onDownloadedFileExists, string localDestinationFolder)
    {
        // Every public operation runs in the same order: check the capability, then the
        // connection, then the Core method. An unsupported operation therefore fails with
        // NotSupportedException before connection state is looked at. The token comes from the
        // Cancellation property, which falls back to CancellationToken.None when there is no
        // initiator.
        await EnsureCapability(FileManagerCapability.DownloadFile, Cancellation);
        await EnsureConnected(Cancellation);
        await DownloadFilesCore(remoteFilenames, onDownloadedFileExists, localDestinationFolder);
    }

    /// <summary>
    /// Downloads a file from the source as a stream.
    /// </summary>
    /// <param name="remoteFileName"></param>
    /// <param name="targetStream"></param>
    /// <returns></returns>
    public async Task DownloadFileStream(string remoteFileName, Stream targetStream)
    {
        await EnsureCapability(FileManagerCapability.DownloadFilesViaStream, Cancellation);
        await EnsureConnected(Cancellation);
        await DownloadFileStreamCore(remoteFileName, targetStream);
    }

    /// <summary>
    /// Renames a file on this location.
    /// </summary>
    /// <param name="oldFileName">They name of the file to rename</param>
    /// <param name="newFileName">The new name of the file to be renamed</param>
    /// <returns></returns>
    public virtual async Task RenameFile(string oldFileName, string newFileName)
    {
        // Arguments are validated before any capability or connection check, so bad input fails at
        // once with ArgumentException. The exception message is only the parameter name.
        if (string.IsNullOrWhiteSpace(oldFileName))
        {
            throw new ArgumentException(nameof(oldFileName));
        }
        if (string.IsNullOrWhiteSpace(newFileName))
        {
            throw new ArgumentException(nameof(newFileName));
        }
        await EnsureCapability(FileManagerCapability.RenameFile, Cancellation);
        await EnsureConnected(Cancellation);
        await RenameFileCore(oldFileName, newFileName);
    }

    /// <summary>
    /// Deletes files by the given file names, non-relative to host / folder
    /// </summary>
    /// <param name="remoteFileNames"></param>
    /// <param name="onDeletedFileNotFound"></param>
    /// <returns></returns>
    public virtual async Task DeleteFiles(string[] remoteFileNames, OnDeletedFileNotFound onDeletedFileNotFound)
    {
        await EnsureCapability(FileManagerCapability.DeleteFile, Cancellation);
        await EnsureConnected(Cancellation);
        await DeleteFilesCore(remoteFileNames, onDeletedFileNotFound);
    }

    /// <summary>
    /// Uploads files to this protocol source.
    /// </summary>
    /// <param name="sourceFilePaths">Collection of local file paths to upload</param>
    /// <param name="onUploadedFileExists">Action to take when the file to upload already exists on the source</param>
    /// <param name="destinationFolder">The folder where to upload the files</param>
    public virtual async Task UploadFiles(string[] sourceFilePaths, OnUploadedFileExists onUploadedFileExists, string destinationFolder)
    {
        await EnsureCapability(FileManagerCapability.UploadFile, Cancellation);
        await EnsureConnected(Cancellation);
        await UploadFilesCore(sourceFilePaths, onUploadedFileExists, destinationFolder);
    }

    /// <summary>
    /// Uploads a file to the server
    /// </summary>
    /// <param name="sourceFileStream"></param>
    /// <param name="sourceFileName"></param>
    /// <param name="onUploadedFileExists"></param>
    /// <param name="destinationFolder"></param>
    /// <returns></returns>
    public virtual async Task UploadFileStream(Stream sourceFileStream, string sourceFileName, OnUploadedFileExists onUploadedFileExists, string destinationFolder)
    {
        await EnsureCapability(FileManagerCapability.UploadFileViaStream, Cancellation);
        await EnsureConnected(Cancellation);
        await UploadFileStreamCore(sourceFileStream, sourceFileName, onUploadedFileExists, destinationFolder);
    }

    /// <summary>
    /// Creates a folder on this location.
    /// </summary>
    /// <param name="folderName"></param>
    /// <returns></returns>
    public virtual async Task CreateFolder(string folderName)
    {
        await EnsureCapability(FileManagerCapability.CreateFolder, Cancellation);
        await EnsureConnected(Cancellation);
        await CreateFolderCore(folderName);
    }

    /// <summary>
    /// Deletes a folder on this location.
    /// </summary>
    /// <param name="folderName">They name of the folder to delete</param>
    /// <returns></returns>
    public virtual async Task DeleteFolder(string folderName)
    {
        await EnsureCapability(FileManagerCapability.DeleteFolder, Cancellation);
        await EnsureConnected(Cancellation);
        await DeleteFolderCore(folderName);
    }

    /// <summary>
    /// Renames a folder on this location.
    /// </summary>
    /// <param name="oldFolderName">They name of the folder to rename</param>
    /// <param name="newFolderName">The new name of the file to be renamed</param>
    /// <returns></returns>
    public virtual async Task RenameFolder(string oldFolderName, string newFolderName)
    {
        if (string.IsNullOrWhiteSpace(oldFolderName))
        {
            throw new ArgumentException(nameof(oldFolderName));
        }
        if (string.IsNullOrWhiteSpace(newFolderName))
        {
            throw new ArgumentException(nameof(newFolderName));
        }
        await EnsureCapability(FileManagerCapability.RenameFolder, Cancellation);
        await EnsureConnected(Cancellation);
        await RenameFolderCore(oldFolderName, newFolderName);
    }

    /// <summary>
    /// Get the full listing of the files and subdirectories for the login directory of a source
    /// </summary>
    /// <returns></returns>
    public virtual async Task<ListCloudFilesResult> List()
    {
        // List checks the capability but not the connection, so ListCore runs even for a
        // Disconnected location, and any failure comes from the override.
        await EnsureCapability(FileManagerCapability.ListFilesAndFolders, Cancellation);
        return await ListCore();
    }

    /// <summary>
    /// Zips files into an archive.
    /// </summary>
    /// <param name="fileNames">A collection of local filenames</param>
    /// <param name="resultingArchiveName">Resulting archive name, without extension</param>
    /// <param name="collisionResolution">What to do if files with the target name exist</param>
    /// <returns></returns>
    public virtual async Task ZipFiles(string[] fileNames, string resultingArchiveName, ZipFileCollisionResolution collisionResolution)
    {
        // Both a null array and an empty array are rejected; other operations pass arrays on
        // without checking.
        if (fileNames is null || fileNames.Length == 0)
        {
            throw new ArgumentException(nameof(fileNames));
        }
        if (string.IsNullOrWhiteSpace(resultingArchiveName))
        {
            throw new ArgumentException(nameof(resultingArchiveName));
        }
        await EnsureCapability(FileManagerCapability.ZipFiles, Cancellation);
        await EnsureConnected(Cancellation);
        await ZipFilesCore(fileNames, resultingArchiveName, collisionResolution);
    }

    /// <summary>
    /// Zips a folder.
    /// </summary>
    /// <param name="folderName">Folder name</param>
    /// <param name="resultingArchiveName">Resulting archive name, without extension</param>
    /// <returns></returns>
    public virtual async Task ZipFolder(string folderName, string resultingArchiveName)
    {
        if (string.IsNullOrWhiteSpace(folderName))
        {
            throw new ArgumentException(nameof(folderName));
        }
        if (string.IsNullOrWhiteSpace(resultingArchiveName))
        {
            throw new ArgumentException(nameof(resultingArchiveName));
        }
        await EnsureCapability(FileManagerCapability.ZipFolder, Cancellation);
        await EnsureConnected(Cancellation);
        await ZipFolderCore(folderName, resultingArchiveName);
    }
    
    /// <summary>
    /// Unzips a non-chunked archive file from the source to a folder on this source.
    /// </summary>
    /// <param name="sourceArchiveName">Archive name, with path.</param>
    /// <param name="targetFolder">Target folder on this source.</param>
    /// <param name="collisionOption">Unzip collision option.</param>
    public virtual async Task UnzipFile(string sourceArchiveName, string targetFolder, FileExistsOptionWithRename collisionOption)
    {
        if (string.IsNullOrWhiteSpace(sourceArchiveName))
        {
            throw new ArgumentException(nameof(sourceArchiveName));
        }
        // This is gated by the ZipFolder capability, not by a separate unzip capability, so an
        // adapter that advertises ZipFolder also allows UnzipFile. targetFolder is not validated
        // and may be null or empty.
        await EnsureCapability(FileManagerCapability.ZipFolder, Cancellation);
        await EnsureConnected(Cancellation);
        await UnzipFileCore(sourceArchiveName, targetFolder, collisionOption);
    }

    /// <summary>
    /// Copies a folder and its contents from the current source to another location 
    /// of the same type in direct mode.
    /// </summary>
    /// <param name="destinationFolderLocation">Destination location</param>
    /// <param name="folderName">Folder name</param>
    /// <param name="collisionOption">File collision option</param>
    /// <returns></returns>
    public virtual async Task CopyFolder(ILocation destinationFolderLocation, string folderName, OnCopiedFileExists collisionOption)
    {
        if (destinationFolderLocation is null)
        {
            throw new ArgumentException(nameof(destinationFolderLocation));
        }
        await EnsureCapability(FileManagerCapability.CopyFolderMatching, Cancellation);
        await EnsureConnected(Cancellation);
        // Both copy operations run in direct mode only, between locations of the same
        // LocationType. Any other pair throws ArgumentException after the capability and
        // connection checks have passed.
        if (destinationFolderLocation.LocationType == SourceLocation.LocationType)
        {
            await CopyFolderMatchingCore(destinationFolderLocation, folderName, collisionOption);
        }
        else
        {
            throw new ArgumentException("Copying between different source types is not currently supported");
        }
    }

    /// <summary>
    /// Copies files from this location to another location in direct mode.
    /// </summary>
    /// <param name="destinationLocation">Location where to copy files.</param>
    /// <param name="sourceFilePaths">File paths to copy</param>
    /// <param name="collisionOption">File conflict resolution</param>
    public virtual async Task CopyListOfFiles(ILocation destinationLocation, string[] sourceFilePaths, OnCopiedFileExists collisionOption)
    {
        if (destinationLocation is null)
        {
            throw new ArgumentException(nameof(destinationLocation));
        }
        await EnsureCapability(FileManagerCapability.CopyListOfFilesMatching, Cancellation);
        await EnsureConnected(Cancellation);
        // Same rule as CopyFolder: the destination must share this location's LocationType.
        // sourceFilePaths is passed on without checking for null or empty.
        if (destinationLocation.LocationType == SourceLocation.LocationType)
        {
            await CopyListOfFilesMatchingCore(destinationLocation, sourceFilePaths, collisionOption);
        }
        else
        {
            throw new ArgumentException("Copying between sources of different types is not supported");
        }
    }

    /// <summary>
    /// Downloads a folder from the source to a local folder.
    /// </summary>
    /// <param name="destinationLocation">The location to download files to.</param>
    /// <param name="localDestinationFolder">Destination folder on the local filesystem</param>
    /// <param name="sourceFolderName">Source folder name</param>
    /// <param name="onDownloadedFolderExists">Action to take when the download destination already exists</param>
    public async Task DownloadFolder(ILocation destinationLocation, string localDestinationFolder, string sourceFolderName, OnDownloadedFolderExists onDownloadedFolderExists)
    {
        // Folder download reuses the DownloadFile capability, and folder upload below reuses
        // UploadFile, so they have no capability of their own.
        await EnsureCapability(FileManagerCapability.DownloadFile, Cancellation);
        await EnsureConnected(Cancellation);
        await DownloadFolderCore(destinationLocation, localDestinationFolder, sourceFolderName, onDownloadedFolderExists);
    }

    /// <summary>
    /// Uploads a folder to this protocol source.
    /// </summary>
    /// <param name="sourceFolderLocation">Location of the folder to upload.</param>
    /// <param name="sourceFolderPath">Folder path</param>
    /// <param name="onUploadedFolderExists">Action to take when the folder to upload already exists on the source.</param>
    public async Task UploadFolder(ILocation sourceFolderLocation, string sourceFolderPath, OnUploadedFolderExists onUploadedFolderExists)
    {
        await EnsureCapability(FileManagerCapability.UploadFile, Cancellation);
        await EnsureConnected(Cancellation);
        await UploadFolderCore(sourceFolderLocation, sourceFolderPath, onUploadedFolderExists);
    }

    /// <summary>
    /// Zips files on this host into a ZIP archive
    /// </summary>
    /// <param name="fileNames">File names, incl. paths on this host</param>
    /// <param name="resultingArchiveName">The archive file name, without extension</param>
    /// <param name="collisionResolution">What to do if an archive with the specified name exists</param>
    /// <returns></returns>
    protected virtual Task ZipFilesCore(string[] fileNames, string resultingArchiveName, ZipFileCollisionResolution collisionResolution)
    {
        // Default for adapters without zip support. It returns a faulted task instead of throwing,
        // so the error comes out when the task is awaited.
        return Task.FromException(new NotSupportedException(
            "Zipping files is not supported by this location"));
    }

    /// <summary>
    /// Zips a folder on this location into a ZIP archive
    /// </summary>
    /// <param name="resultingArchiveName">The archive file name, without extension</param>
    /// <param name="folderName">Folder name</param>
    /// <returns></returns>
    protected virtual Task ZipFolderCore(string folderName, string resultingArchiveName)
    {
        return Task.FromException(new NotSupportedException(
            "Zipping folders is not supported by this location"));
    }

    /// <summary>
    /// Unzips a non-chunked archive file from this location to a folder on the specified location.
    /// </summary>
    /// <param name="sourceArchiveName">Archive name, with path.</param>
    /// <param name="targetFolder">Target folder on this location.</param>
    /// <param name="collisionOption">Unzip collision option.</param>
    protected virtual Task UnzipFileCore(string sourceArchiveName, string targetFolder, FileExistsOptionWithRename collisionOption)
    {
        return Task.FromException(new NotSupportedException(
            "Unzipping files is not supported by this location"));
    }

    /// <summary>
    /// Copies files from this location to another location in direct mode.
    /// </summary>
    /// <param name="destinationLocation">Location where to copy files.</param>
    /// <param name="sourceFilePaths">Path to file, including matching.</param>
    /// <param name="collisionOption">File conflict resolution</param>
    protected virtual Task CopyListOfFilesMatchingCore(ILocation destinationLocation, string[] sourceFilePaths, OnCopiedFileExists collisionOption)
    {
        return Task.FromException(new NotSupportedException(
            "Copying is not supported for this source type"));
    }

    /// <summary>
    /// Checks for conflicts. Returns the resolution to apply.
    /// </summary>
    /// <param name="predicate">Function that validates an assumption</param>
    /// <param name="conflict">The conflict description</param>
    /// <returns></returns>
    protected virtual async Task<FileTaskConflictResolution> CheckForConflictsInteractive(AssumptionValidPredicate predicate, FileTaskConflict conflict)
    {
        if (conflict is null)
        {
            throw new ArgumentNullException(nameof(conflict));
        }
        // Order of precedence: a resolution predefined on the conflict replaces any choice
        // remembered by the choice manager, and only when neither exists is the user asked.
        var existingChoice = this.Initiator.ChoiceManager.PeekExistingChoiceForConflict(conflict);
        if (conflict.PredefinedResolution != null)
        {
            existingChoice = conflict.PredefinedResolution;
        }

        if (existingChoice?.Resolution == FileTaskConflictResolution.TryIgnoreFailure)
        {
            return FileTaskConflictResolution.TryIgnoreFailure;
        }

        // If the predicate reports that the assumption holds, there is no conflict and the
        // operation goes ahead without asking the user. This check runs after the TryIgnoreFailure
        // shortcut, so a remembered ignore skips the predicate entirely. It reads
        // Initiator.Cancellation directly, so a null Initiator or Cancellation throws here, unlike
        // the Cancellation property.
        if (await predicate(this.Initiator.Cancellation.Token))
        {
            return FileTaskConflictResolution.TryIgnoreFailure;
        }

        // A remembered Abort only updates the status text. The method still returns the Abort
        // resolution below, and the caller must stop the operation.
        if (existingChoice == FileTaskChoice.Abort)
        {
            this.NotifyOperationAborted();
        }

        if (existingChoice != null)
        {
            return existingChoice.Resolution;
        }
        // Prompts the user. A null reply, such as a closed dialog, counts as Abort, both for the
        // status message and for the value returned.
        var choice = await Initiator.ChoiceManager.RequestChoiceInteractive(conflict);
        if (choice == null || choice.Resolution == FileTaskConflictResolution.Abort)
        {
            this.NotifyOperationAborted();
        }

        return choice == null ? FileTaskConflictResolution.Abort : choice.Resolution;
    }

    /// <summary>
    /// Gets a list of capabilities that this source supports.
    /// </summary>
    /// <returns></returns>
    public virtual Task<ISet<FileManagerCapability>> GetCapabilities(CancellationToken cancellationToken)
    {
        // Default set for derived adapters. Zip, unzip and both copy capabilities are left out, so
        // ZipFiles, ZipFolder, UnzipFile, CopyFolder and CopyListOfFiles fail in EnsureCapability
        // with NotSupportedException unless an override adds them. A new set is built on each
        // call, so callers may change it freely.
        return Task.FromResult<ISet<FileManagerCapability>>(new HashSet<FileManagerCapability>()
        {
            FileManagerCapability.DownloadFile,
            FileManagerCapability.DownloadFilesViaStream,
            FileManagerCapability.UploadFile,
            FileManagerCapability.UploadFileViaStream,
            FileManagerCapability.RenameFile,
            FileManagerCapability.DeleteFile,
            FileManagerCapability.CreateFolder,
            FileManagerCapability.DeleteFolder,
            FileManagerCapability.RenameFolder,
            FileManagerCapability.ListFilesAndFolders,
            FileManagerCapability.CanNavigateDirectoryStructure
        });
    }
    /// <summary>
    /// Raises an exception if the target host object doesn't implement the specified service.
    /// </summary>
    /// <exception cref="NotSupportedException">When the service is not supported</exception>
    protected async Task EnsureCapability(FileManagerCapability fileManagerCapability, CancellationToken token)
    {
        // The capability is compared against null, so it is a reference type rather than an enum;
        // Description is used below in the message.
        if (fileManagerCapability is null)
        {
            throw new ArgumentNullException(nameof(fileManagerCapability));
        }
        // Capabilities are fetched again on every call, so an override of GetCapabilities may
        // compute them from the live connection. The token is passed through to that override.
        var caps = await GetCapabilities(token);
        if (!caps.Contains(fileManagerCapability))
        {
            throw new NotSupportedException(
                $"Supplied operation is not supported for location {fileManagerCapability.Description} for {GetType().Name}");
        }
    }
    
    /// <summary>
    /// Only LocationState.Disconnected is rejected; every other state passes, so an operation can
    /// start while a connection is still being set up. The token is accepted but not observed.
    /// </summary>
    private Task EnsureConnected(CancellationToken cancellationToken)
    {
        var state = SourceLocation.State;
        if (state != LocationState.Disconnected)
        {
            return Task.CompletedTask;
        }
        // Falls back to a generic message when DisconnectReason is null, empty or whitespace, so
        // the exception text is never blank.
        throw new InvalidOperationException(string.IsNullOrWhiteSpace(SourceLocation.DisconnectReason) ? "The target connection has been closed due to an unknown reason." : SourceLocation.DisconnectReason);
    }
    
    /// <summary>
    /// Cross-platform solution for path resolution.
    /// </summary>
    /// <param name="remoteFilename">File name or path, relative to current host and folder</param>
    /// <returns></returns>
    protected virtual Task<string> GetRemoteFilePath(string remoteFilename)
    {
        // Joins the location's Path and the given name in the path style of NixBasedPathUtil,
        // whatever the local OS; for example "/data" and "a.txt" give "/data/a.txt".
        return Task.FromResult(NixBasedPathUtil.Combine(SourceLocation.Path, remoteFilename));
    }

    /// <summary>
    /// Resolves the folder path, with the resource name relative to the host and credential folder
    /// </summary>
    /// <param name="folderName">Folder name to resolve</param>
    /// <returns></returns>
    protected virtual Task<string> GetRemoteFolderPath(string folderName)
    {
        return Task.FromResult(NixBasedPathUtil.Combine(SourceLocation.Path, folderName));
    }

    /// <summary>
    /// Notify the caller that we are deleting a remote folder.
    /// </summary>
    /// <param name="folderName">File name.</param>
    protected virtual void NotifyDeleteFolderProgress(string folderName)
    {
        ((IHasFileTaskStatus)Initiator).SetStatus(Localizer.Localize<FileManagerAdapter>("Deleting folder"));
    }

    /// <summary>
    /// Notify the caller that we are creating a remote folder.
    /// </summary>
    /// <param name="folderName">File name.</param>
    protected virtual void NotifyCreateFolderProgress(string folderName)
    {
        ((IHasFileTaskStatus)Initiator).SetStatus(Localizer.Localize<FileManagerAdapter>("Creating folder"));
    }

    /// <summary>
    /// Notify the caller that we are uploading a file that matches the specified pattern.
    /// </summary>
    /// <param name="fileName">File name.</param>
    /// <param name="nFile">Number of this file in the file set.</param>
    /// <param name="nTotal">Total file count in the file set.</param>
    protected virtual void NotifyUploadFileProgress(string fileName, int nFile, int nTotal)
    {
        // The null check makes this safe to call without an initiator. Several other Notify
        // methods cast Initiator directly and throw when it is null.
        IHasFileTaskStatus status = Initiator;
        if (status != null)
        {
            // nFile is zero-based and shown as one-based; for example nFile 0 and nTotal 3 shows
            // "Uploading file 1 of 3". The progress object receives the raw zero-based index.
            status.SetStatus(string.Format(Localizer.Localize<FileManagerAdapter>("Uploading file {0} of {1}"), nFile + 1, nTotal));
            status.NotifyProgressChanged(FileTaskUploadProgress.ForFile(fileName, nFile, nTotal));
        }
    }


    /// <summary>
    /// Notify the caller that we are uploading a file.
    /// </summary>
    /// <param name="fileName">File name.</param>
    protected virtual void NotifyUploadSignleFileProgress(string fileName)
    {
        IHasFileTaskStatus status = Initiator;
        if (status != null)
        {
            status.SetStatus(string.Format(Localizer.Localize<FileManagerAdapter>("Uploading file {0}"), fileName));
            // A single upload is reported as index 0 of a set of 1.
            status.NotifyProgressChanged(FileTaskUploadProgress.ForFile(fileName, 0, 1));
        }
    }
    
    /// <summary>
    /// Notify the caller that we are deleting a remote file that matches the specified pattern.
    /// </summary>
    /// <param name="remoteFileName">File name.</param>
    /// <param name="nFile">Number of this file in the file set.</param>
    /// <param name="nTotal">Total file count in the file set.</param>
    protected virtual void NotifyDeleteFileProgress(string remoteFileName, int nFile, int nTotal)
    {
        ((IHasFileTaskStatus)Initiator).SetStatus(string.Format(Localizer.Localize<FileManagerAdapter>("Deleting file {0} of {1}"), nFile + 1, nTotal));
        ((IHasFileTaskStatus)Initiator).NotifyProgressChanged(FileTaskDeleteProgress.ForFile(remoteFileName, nFile, nTotal));
    }

    /// <summary>
    /// Notify the caller that we are downloading a file that matches the specified pattern.
    /// </summary>
    /// <param name="remoteFilename">File name.</param>
    /// <param name="nFile">Number of this file in the file set.</param>
    /// <param name="nTotal">Total file count in the file set.</param>
    protected virtual void NotifyDownloadFileProgress(string remoteFilename, int nFile, int nTotal)
    {
        IHasFileTaskStatus status = Initiator;
        if (status != null)
        {
            status.SetStatus(string.Format(Localizer.Localize<FileManagerAdapter>("Downloading file {0} of {1}"), nFile + 1, nTotal));
            status.NotifyProgressChanged(FileTaskDownloadProgress.ForFile(remoteFilename, nFile, nTotal));
        }
    }

    /// <summary>
    /// Notify the caller that we are renaming a folder.
    /// </summary>
    /// <param name="oldFolderName">Old folder name.</param>
    /// <param name="newFolderName">New folder name.</param>
    protected virtual void NotifyRenameFolderProgress(string oldFolderName, string newFolderName)
    {
        ((IHasFileTaskStatus)Initiator).SetStatus(Localizer.Localize<FileManagerAdapter>("Folder renaming in progress"));
    }

    /// <summary>
    /// Notify the caller that we are renaming a file.
    /// </summary>
    /// <param name="oldFileName">Old file name.</param>
    /// <param name="newFileName">New file name.</param>
    protected virtual void NotifyRenameFileProgress(string oldFileName, string newFileName)
    {
        ((IHasFileTaskStatus)Initiator).SetStatus(Localizer.Localize<FileManagerAdapter>("File renaming in progress"));
    }

    /// <summary>
    /// Notify the caller that the operation was aborted
    /// </summary>
    protected virtual void NotifyOperationAborted()
    {
        ((IHasFileTaskStatus)Initiator).SetStatus(Localizer.Localize<FileManagerAdapter>("Operation aborted"));
    }

    /// <summary>
    /// Notify the caller that we are copying a directory.
    /// </summary>
    /// <param name="folderName">Folder name.</param>
    protected virtual void NotifyCopyFolderProgress(string folderName)
    {
        ((IHasFileTaskStatus)Initiator).SetStatus(Localizer.Localize<FileManagerAdapter>("Copying folder in progress"));
    }
    
    /// <summary>
    /// The first name a folder has free for an upload stored beside a file of its name (Rename, KeepBoth): "report (2).csv",
    /// "report (3).csv" ..., as a zip's files are renamed on extraction (ZipArchiveUtil).
    /// </summary>
    protected static async Task<string> FreeFileNameAsync(string fileName, Func<string, Task<bool>> exists)
    {
        for (int n = 2; ; n++)
        {
            string candidate = Path.GetFileNameWithoutExtension(fileName) + $" ({n})" + Path.GetExtension(fileName);
            if (!await exists(candidate))
            {
                return candidate;
            }
        }
    }

    /// <summary>
    /// Returns a localized message for uploaded file already exists.
    /// </summary>
    /// <param name="fileName">File name</param>
    /// <returns></returns>
    protected virtual string GetUploadedFileExistsMessage(string fileName)
    {
        // Only the last path segment is shown in the message; for example "/a/b/report.pdf" shows
        // as "report.pdf".
        return string.Format(Localizer.Localize<FileManagerAdapter>("The file {0} to be uploaded already exists on the target"), NixBasedPathUtil.GetFileNameWithExtension(fileName));
    }

    /// <summary>
    /// Returns a localized message for deleted file not found.
    /// </summary>
    /// <param name="fileName">File name.</param>
    /// <returns></returns>
    protected virtual string GetDeletedFileMissingMessage(string fileName)
    {
        return string.Format(Localizer.Localize<FileManagerAdapter>("The remote file {0} to be deleted on the target was not found"), NixBasedPathUtil.GetFileNameWithExtension(fileName));
    }

    /// <summary>
    /// Return a localized message for a downloaded file not found.
    /// </summary>
    /// <param name="fileName">File name.</param>
    /// <returns></returns>
    protected virtual string GetDownloadedFileMissingMessage(string fileName)
    {
        return string.Format(Localizer.Localize<FileManagerAdapter>("The remote file {0} to be downloaded on the target was not found"), NixBasedPathUtil.GetFileNameWithExtension(fileName));
    }

    protected virtual string GetDownloadedFileExistsMessage(string fileName)
    {
        return string.Format(Localizer.Localize<FileManagerAdapter>("File {0} to be downloaded already exists"), NixBasedPathUtil.GetFileNameWithExtension(fileName));
    }

    protected virtual string GetRenamedFileExistsMessage(string fileName)
    {
        return string.Format(Localizer.Localize<FileManagerAdapter>("File {0} to be renamed already exists"), NixBasedPathUtil.GetFileNameWithExtension(fileName));
    }

    /// <summary>
    /// Returns a localized message for copied file already exists.
    /// </summary>
    /// <param name="fileName">File name</param>
    /// <returns></returns>
    protected virtual string GetCopiedFileExistsMessage(string fileName)
    {
        return string.Format(Localizer.Localize<FileManagerAdapter>("The file {0} to be copied already exists at the destination folder"), NixBasedPathUtil.GetFileNameWithExtension(fileName));
    }

    /// <summary>
    /// Downloads files from this location into a local filesystem folder.
    /// </summary>
    /// <param name="remoteFilenames">File names, no path, relative to current host and folder</param>
    /// <param name="onDownloadedFileExists">Action to take when the download destination already exists</param>
    /// <param name="localDestinationFolder">Destination folder on the local filesystem</param>
    /// <returns></returns>
    protected abstract Task DownloadFilesCore(string[] remoteFilenames, OnDownloadedFileExists onDownloadedFileExists, string localDestinationFolder);

    /// <summary>
    ///  Downloads a file from this location as a stream.
    /// </summary>
    /// <param name="remoteFileName"></param>
    /// <param name="targetStream"></param>
    /// <returns></returns>
    protected abstract Task DownloadFileStreamCore(string remoteFileName, Stream targetStream);
    
    /// <summary>
    /// Renames files on this location.
    /// </summary>
    /// <param name="oldFileName">Absolute or relative file path on the host to rename</param>
    /// <param name="newFileName">New file name</param>
    /// <returns></returns>
    protected abstract Task RenameFileCore(string oldFileName, string newFileName);

    /// <summary>
    /// Deletes files by the given file names, non-relative to host / folder
    /// </summary>
    /// <param name="remoteFileNames"></param>
    /// <param name="onDeletedFileNotFound"></param>
    /// <returns></returns>
    protected abstract Task DeleteFilesCore(string[] remoteFileNames, OnDeletedFileNotFound onDeletedFileNotFound);

    /// <summary>
    /// Upload files to this protocol source.
    /// </summary>
    /// <param name="sourceFilePaths">Collection of file paths to upload</param>
    /// <param name="onUploadedFileExists">Action to take when an uploaded file already exists on the target</param>
    /// <param name="destinationFolder">Upload destination folder on the source.</param>
    protected abstract Task UploadFilesCore(string[] sourceFilePaths, OnUploadedFileExists onUploadedFileExists, string destinationFolder);

    /// <summary>
    /// Uploads a file to this protocol source.
    /// </summary>
    /// <param name="sourceFileStream">A stream with file content</param>
    /// <param name="sourceFileName">File name</param>
    /// <param name="onUploadedFileExists">Action to take when the target file already exists</param>
    /// <param name="destinationFolder">Upload destination folder on the source.</param>
    protected abstract Task UploadFileStreamCore(Stream sourceFileStream, string sourceFileName, OnUploadedFileExists onUploadedFileExists, string destinationFolder);

    /// <summary>
    /// Creates a folder in current folder on the source.
    /// </summary>
    /// <param name="folderName">Folder name</param>
    /// <returns></returns>
    protected abstract Task CreateFolderCore(string folderName);

    /// <summary>
    /// Deletes a folder on this protocol source.
    /// </summary>
    /// <param name="folderName">The name of the folder to delete</param>
    /// <returns></returns>
    protected abstract Task DeleteFolderCore(string folderName);

    /// <summary>
    /// Renames a folder on this protocol source.
    /// </summary>
    /// <param name="folderPath">The old name of the folder</param>
    /// <param name="folderCopyPath">The new name of the folder</param>
    /// <returns></returns>
    protected abstract Task RenameFolderCore(string folderPath, string folderCopyPath);

    /// <summary>
    /// Copies a folder and its contents from this location to another location.
    /// </summary>
    /// <param name="destinationFolderLocation">Destination location</param>
    /// <param name="folderName">Source folder name</param>
    /// <param name="collisionOption">File collision option.</param>
    protected abstract Task CopyFolderMatchingCore(ILocation destinationFolderLocation, string folderName, OnCopiedFileExists collisionOption);

    /// <summary>
    /// Downloads a folder from this location into a local filesystem folder.
    /// </summary>
    /// <param name="sourceLocation">The source location</param>
    /// <param name="localDestinationFolder">Destination folder on the local filesystem</param>
    /// <param name="sourceFolderName">Folder name</param>
    /// <param name="onDownloadedFolderExists">Action on conflict</param>
    protected abstract Task DownloadFolderCore(ILocation sourceLocation, string localDestinationFolder, string sourceFolderName, OnDownloadedFolderExists onDownloadedFolderExists);

    /// <summary>
    /// Uploads a directory to this protocol source.
    /// </summary>
    /// <param name="sourceFolderLocation">Folder location</param>
    /// <param name="sourceFolderPath">Folder path</param>
    /// <param name="onUploadedFolderExists">Action if the folder exists</param>
    protected abstract Task UploadFolderCore(ILocation sourceFolderLocation, string sourceFolderPath, OnUploadedFolderExists onUploadedFolderExists);

    /// <summary>
    /// Get the full listing of the files and subdirectories for the login directory of a source
    /// </summary>
    /// <returns></returns>
    protected abstract Task<ListCloudFilesResult> ListCore();

    /// <summary>
    /// Performs an assumption validity test
    /// </summary>
    /// <returns></returns>
    protected delegate Task<bool> AssumptionValidPredicate(CancellationToken token);

    /// <summary>
    /// Disposes this instance.
    /// </summary>
    public abstract void Dispose();

    /// <param name="initiator">The task that created the protocol instance.</param>
    /// <param name="location">The source location.</param>
    protected FileManagerAdapter(FileTask initiator, Location location)
    {
        // Initiator may be null: the Cancellation property and some notifications allow for that.
        // CheckForConflictsInteractive and the Notify methods that cast Initiator directly do not.
        this.sourceLocation = location;
        this.Initiator = initiator;
    }  
}
