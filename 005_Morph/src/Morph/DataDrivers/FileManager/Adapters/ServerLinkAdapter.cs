/*
 * Carries out file manager operations against a folder in a server space, turning each adapter
 * call into requests on the connection's API client, and file content into transfers through a
 * DataTransferUtility. Batch methods walk their list in order and report progress for each item.
 * Each item then goes through CheckForConflictsInteractive, whose resolution decides the outcome:
 * Skip passes the item over, Abort ends the batch quietly, Fail throws, Rename (uploads only)
 * stores under a free name, and otherwise the transfer runs. Remote names become full paths
 * through GetRemoteFilePath and GetRemoteFolderPath. Stream transfers and the folder copy,
 * download and upload operations throw NotSupportedException, and GetCapabilities withdraws the
 * two stream capabilities.
 */
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.DataDrivers.FileManager.Conflicts;
using Morph.DataDrivers.FileManager.Locations;
using Morph.DataDrivers.FileTransfer.Exceptions;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataDrivers.MorphServer;
using Morph.Server.Sdk.Client;
using System.IO;

namespace Morph.DataDrivers.FileManager.Adapters;

public partial class ServerLinkAdapter : FileManagerAdapter
{
    /// <summary>
    /// Shared by every operation: it supplies the API client, session and space name passed with
    /// each server request.
    /// </summary>
    private readonly IServerConnection serverConnection;
    /// <summary>
    /// Server folder the adapter works in; its Path is the parent passed for renames, folder
    /// creation and browsing.
    /// </summary>
    private readonly ServerLinkLocation serverLocation;

    /// <summary>
    /// Both arguments are required; location also goes to the base class as the source location.
    /// </summary>
    public ServerLinkAdapter(FileTask initiator, IServerConnection connection, ServerLinkLocation location)
        : base(initiator, location)
    {
        serverConnection = connection ?? throw new ArgumentNullException("connection");
        serverLocation = location ?? throw new ArgumentNullException("location");
    }

    protected override async Task DownloadFilesCore(string[] remoteFilenames, OnDownloadedFileExists onDownloadedFileExists, string localDestinationFolder)
    {
        // One transfer utility serves the whole batch; it takes the connection's API client as the
        // IMorphServerApiClient that it extends.
        DataTransferUtility dataTransferUtility = new DataTransferUtility(serverConnection.ApiClient, serverConnection.ApiSession, serverConnection.SpaceName);
        for (int index = 0; index < remoteFilenames.Length; index++)
        {
            string remoteFilename = remoteFilenames[index];
            // The remote path is resolved before any check, and progress is reported with a
            // zero-based index, so the third of five files reports index 2 of 5.
            string remoteFilePath = await GetRemoteFilePath(remoteFilename);
            // The local target keeps the remote name under the destination folder, so "a.csv" into
            // "C:\out" becomes "C:\out\a.csv".
            string filePath = Path.Combine(localDestinationFolder, remoteFilename);
            NotifyDownloadFileProgress(remoteFilename, index, remoteFilenames.Length);
            // First of two checks per file. Its predicate is true when no local file is in the
            // way, and the caller's onDownloadedFileExists can settle the conflict without asking.
            var tuple = new FileTaskConflict(FileTaskConflictType.DownloadedFileExistsAlready, GetDownloadedFileExistsMessage(remoteFilename), FileTaskChoice.Overwrite, FileTaskChoice.Skip, FileTaskChoice.Abort).WithPredefinedResolution(onDownloadedFileExists);
            FileTaskConflictResolution resolution = await CheckForConflictsInteractive((CancellationToken _) => Task.FromResult(!File.Exists(filePath)), tuple);
            // Fail throws and ends the batch with an error, while Abort returns normally; in both
            // cases files downloaded earlier in the batch stay on disk.
            if (resolution == FileTaskConflictResolution.Fail)
            {
                throw new IOException(GetDownloadedFileExistsMessage(remoteFilename));
            }
            if (resolution == FileTaskConflictResolution.Skip)
            {
                continue;
            }
            if (resolution == FileTaskConflictResolution.Abort)
            {
                return;
            }
            // Second check: the predicate is true while the file still exists on the server. This
            // conflict offers Ignore or Abort and has no predefined resolution.
            resolution = await CheckForConflictsInteractive((CancellationToken cancellationToken) => serverConnection.ApiClient.SpaceFileExistsAsync(serverConnection.ApiSession, serverConnection.SpaceName, remoteFilePath, cancellationToken), new FileTaskConflict(FileTaskConflictType.DownloadedFileMissing, GetDownloadedFileMissingMessage(remoteFilename), FileTaskChoice.Ignore, FileTaskChoice.Abort));
            if (resolution == FileTaskConflictResolution.Skip)
            {
                continue;
            }
            if (resolution == FileTaskConflictResolution.Abort)
            {
                return;
            }
            // Reached only when neither check skipped or aborted the file; any local file of that
            // name is written over here.
            await dataTransferUtility.SpaceDownloadFileIntoFileAsync(remoteFilePath, filePath, Cancellation, compressionEnabled: true);
        }
    }

    protected override Task DownloadFileStreamCore(string remoteFileName, Stream targetStream)
    {
        // Stream download is not offered, and GetCapabilities drops DownloadFilesViaStream so
        // callers can learn this before trying.
        throw new NotSupportedException(Localizer.Localize<ServerLinkAdapter>(StringResolver.Lookup(-1523414755)));
    }

    protected override async Task RenameFileCore(string oldFileName, string newFileName)
    {
        NotifyRenameFileProgress(oldFileName, newFileName);
        // Existence is checked on the full remote path, but the rename request below takes the
        // location path plus the bare old and new names.
        string oldFilePath = await GetRemoteFilePath(oldFileName);
        if (!(await serverConnection.ApiClient.SpaceFileExistsAsync(serverConnection.ApiSession, serverConnection.SpaceName, oldFilePath, Cancellation)))
        {
            // A missing source raises a plain Exception before any rename request is sent.
            throw new Exception(StringResolver.Lookup(-1523414677) + oldFileName + StringResolver.Lookup(-1523380847));
        }
        await serverConnection.ApiClient.SpaceRenameFileAsync(serverConnection.ApiSession, serverConnection.SpaceName, serverLocation.Path, oldFileName, newFileName, Cancellation);
    }

    protected override async Task DeleteFilesCore(string[] remoteFileNames, OnDeletedFileNotFound onDeletedFileNotFound)
    {
        for (int index = 0; index < remoteFileNames.Length; index++)
        {
            string item = remoteFileNames[index];
            string name = await GetRemoteFilePath(item);
            NotifyDeleteFileProgress(item, index, remoteFileNames.Length);
            // The predicate is true while the remote file exists, so a conflict here means the
            // file is already gone; onDeletedFileNotFound can decide the outcome in advance.
            var tuple = new FileTaskConflict(FileTaskConflictType.DeletedFileMissing, GetDeletedFileMissingMessage(item), FileTaskChoice.Ignore, FileTaskChoice.Abort).WithPredefinedResolution(onDeletedFileNotFound);
            var onDeletedFileMissingResolution = await CheckForConflictsInteractive((CancellationToken cancellationToken) => serverConnection.ApiClient.SpaceFileExistsAsync(serverConnection.ApiSession, serverConnection.SpaceName, name, cancellationToken), tuple);
            if (onDeletedFileMissingResolution == FileTaskConflictResolution.Skip)
            {
                continue;
            }
            if (onDeletedFileMissingResolution == FileTaskConflictResolution.Abort)
            {
                return;
            }
            // Fail throws ServerFileNotFoundException carrying the full remote path; files deleted
            // earlier in the batch stay deleted.
            if (onDeletedFileMissingResolution == FileTaskConflictResolution.Fail)
            {
                throw new ServerFileNotFoundException(name, "File " + name + " cannot be deleted because it is not found on server.");
            }
            await serverConnection.ApiClient.SpaceDeleteFileAsync(serverConnection.ApiSession, serverConnection.SpaceName, name, Cancellation);
        }
    }

    protected override async Task UploadFilesCore(string[] sourceFilePaths, OnUploadedFileExists onUploadedFileExists, string destinationFolder)
    {
        DataTransferUtility dataTransferUtility = new DataTransferUtility(serverConnection.ApiClient, serverConnection.ApiSession, serverConnection.SpaceName);
        for (int index = 0; index < sourceFilePaths.Length; index++)
        {
            string sourceFilePath = sourceFilePaths[index];
            // Only the file name of the local path is used remotely, so "C:\data\a.csv" is checked
            // as GetRemoteFilePath("a.csv").
            string sourceFileName = Path.GetFileName(sourceFilePath);
            string remoteFilename = await GetRemoteFilePath(sourceFileName);
            NotifyUploadFileProgress(sourceFilePath, index, sourceFilePaths.Length);
            var tuple = new FileTaskConflict(FileTaskConflictType.UploadedFileExistsAlready, GetUploadedFileExistsMessage(sourceFilePath), FileTaskChoice.Overwrite, FileTaskChoice.Skip, FileTaskChoice.Abort).WithPredefinedResolution(onUploadedFileExists);
            // The existence check is negated, so a conflict arises exactly when a file of that
            // name is already on the server.
            FileTaskConflictResolution fileTaskConflictResolution = await CheckForConflictsInteractive(async (CancellationToken cancellationToken) => !(await serverConnection.ApiClient.SpaceFileExistsAsync(serverConnection.ApiSession, serverConnection.SpaceName, remoteFilename, cancellationToken)), tuple);
            if (fileTaskConflictResolution == FileTaskConflictResolution.Skip)
            {
                continue;
            }
            if (fileTaskConflictResolution == FileTaskConflictResolution.Abort)
            {
                return;
            }
            if (fileTaskConflictResolution == FileTaskConflictResolution.Fail)
            {
                string name = remoteFilename;
                throw new ServerFileAlreadyExistsException(name, $"File {sourceFileName} already exists in source path {base.SourceLocation.Path} on {serverConnection.SpaceName} Server and operation is Fail.");
            }
            // Rename keeps the existing server file and uploads the new one alongside it.
            if (fileTaskConflictResolution == FileTaskConflictResolution.Rename)
            {
                // Stored beside the file it met, under the first name the folder has free.
                string freeName = await FreeFileNameAsync(sourceFileName, async name => await serverConnection.ApiClient.SpaceFileExistsAsync(serverConnection.ApiSession, serverConnection.SpaceName, await GetRemoteFilePath(name), Cancellation));
                // This upload passes false for the compression flag, while the ordinary upload
                // below passes true.
                await dataTransferUtility.SpaceUploadFileAsync(sourceFilePath, destinationFolder, freeName, Cancellation, false);
                continue;
            }
            // Reached when there was no conflict or it resolved to overwrite; the file keeps its
            // source name in destinationFolder.
            await dataTransferUtility.SpaceUploadFileAsync(sourceFilePath, destinationFolder, Cancellation, compressionEnabled: true);
        }
    }

    protected override Task UploadFileStreamCore(Stream sourceFileStream, string sourceFileName, OnUploadedFileExists onUploadedFileExists, string destinationFolderPath)
    {
        throw new NotSupportedException(Localizer.Localize<ServerLinkAdapter>(StringResolver.Lookup(-1523414805)));
    }

    protected override async Task CreateFolderCore(string folderName)
    {
        NotifyCreateFolderProgress(folderName);
        // The new folder is placed directly under the location path, with createIfDoesNotExist set
        // to true.
        await serverConnection.ApiClient.SpaceCreateFolderAsync(serverConnection.ApiSession, serverConnection.SpaceName, serverLocation.Path, folderName, createIfDoesNotExist: true, Cancellation);
    }

    protected override async Task DeleteFolderCore(string folderName)
    {
        NotifyDeleteFolderProgress(folderName);
        // Unlike create and rename, deletion addresses the folder by its full path from
        // GetRemoteFolderPath, with deleteFilesInside set to true.
        await serverConnection.ApiClient.SpaceDeleteFolderAsync(serverConnection.ApiSession, serverConnection.SpaceName, await GetRemoteFolderPath(folderName), deleteFilesInside: true, Cancellation);
    }

    protected override async Task RenameFolderCore(string oldFolderName, string newFolderName)
    {
        NotifyRenameFolderProgress(oldFolderName, newFolderName);
        // replaceIfExists is passed as true, and the folders are named relative to the location
        // path.
        await serverConnection.ApiClient.SpaceRenameFolderAsync(serverConnection.ApiSession, serverConnection.SpaceName, serverLocation.Path, oldFolderName, newFolderName, replaceIfExists: true, Cancellation);
    }

    protected override Task CopyFolderMatchingCore(ILocation destinationFolderLocation, string folderName, OnCopiedFileExists collisionOption)
    {
        throw new NotSupportedException();
    }

    protected override Task DownloadFolderCore(ILocation sourceLocation, string localDestinationFolder, string sourceFolderName, OnDownloadedFolderExists onDownloadedFolderExists)
    {
        throw new NotSupportedException();
    }

    protected override Task UploadFolderCore(ILocation sourceFolderLocation, string sourceFolderPath, OnUploadedFolderExists onUploadedFolderExists)
    {
        throw new NotSupportedException();
    }

    public override async Task<ISet<FileManagerCapability>> GetCapabilities(CancellationToken cancellationToken)
    {
        // Starts from the base set and removes only the two stream capabilities whose Core methods
        // here throw NotSupportedException.
        ISet<FileManagerCapability> set = await base.GetCapabilities(cancellationToken);
        set.Remove(FileManagerCapability.DownloadFilesViaStream);
        set.Remove(FileManagerCapability.UploadFileViaStream);
        return set;
    }

    protected override async Task<ListCloudFilesResult> ListCore()
    {
        // A single browse request returns the files and folders directly inside the location path.
        var browsingInfo = await serverConnection.ApiClient.SpaceBrowseAsync(serverConnection.ApiSession, serverConnection.SpaceName, serverLocation.Path, Cancellation);
        ListCloudFilesResult result = new ListCloudFilesResult
        {
            Path = serverLocation.Path
        };
        // Files are added before folders, in the order the server returned them; each entry's Id
        // and Path are the same full remote path.
        foreach (var file in browsingInfo.Files)
        {
            string filePath = await GetRemoteFilePath(file.Name);
            // The extension loses a leading dot, so ".csv" becomes "csv", and the name without
            // extension is derived from the name and the raw extension.
            result.Files.Add(new CloudFileInfo
            {
                Name = file.Name,
                Id = filePath,
                Extension = StringUtil.RemoveIfStartsWith(file.Extension, "."),
                NameWithoutExtension = NixBasedPathUtil.GetFileNameWithoutExtension(file.Name, file.Extension),
                FileSizeBytes = file.FileSizeBytes,
                LastModified = file.LastModified,
                IsHidden = file.IsHidden,
                Path = filePath
            });
        }
        foreach (var folder in browsingInfo.Folders)
        {
            // Folder paths go through GetRemoteFolderPath rather than the file-path helper used
            // above.
            string folderPath = await GetRemoteFolderPath(folder.Name);
            result.Folders.Add(new CloudFolderInfo
            {
                Name = folder.Name,
                Path = folderPath,
                LastModified = folder.LastModified,
                IsHidden = folder.IsHidden,
                Id = folderPath
            });
        }
        return result;
    }

    /// <summary>
    /// Nothing is released here; the connection passed to the constructor is not disposed by this
    /// adapter.
    /// </summary>
    public override void Dispose()
    {
    }
}
