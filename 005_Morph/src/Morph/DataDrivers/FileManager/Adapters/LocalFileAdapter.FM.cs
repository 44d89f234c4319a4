/*
 * Performs file-manager operations on the local disk: downloading, uploading, copying, renaming
 * and deleting files, managing folders, zipping, unzipping and listing a folder. Relative names
 * are resolved against the location's partition root joined with its path, through
 * GetPartitionRootWithPath and GetFullLocalFilePath, while rooted paths are used as given.
 * Per-file loops report progress, then call CheckForConflictsInteractive with a predicate that is
 * true when the step may proceed, and act on the returned resolution before touching the disk. The
 * recursive folder copy shares the _copyFolderAborted flag, which CopyFolderMatchingCore resets
 * before each run. Stream transfers and folder download or upload throw NotSupportedException, and
 * GetCapabilities removes the two stream capabilities.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileManager.Conflicts;
using Morph.DataDrivers.FileManager.Locations;
using Morph.DataDrivers.FileManager.Progress;
using Morph.DataDrivers.FileTransfer.Models;
using MimeKit;

namespace Morph.DataDrivers.FileManager.Adapters;

public partial class LocalFileAdapter : FileManagerAdapter
{
    /// <summary>
    /// Default location whose partition and path anchor every relative name when no other location
    /// is passed.
    /// </summary>
    private readonly LocalFileSystemLocation _localFileSystemLocation;
    /// <summary>
    /// Set by CopyFolderLocal when a file conflict resolves to Abort, so each level of the
    /// recursion can stop after its current subdirectory returns.
    /// </summary>
    private bool _copyFolderAborted;

    /// <summary>
    /// A null location is rejected here. The same location is also handed to the base constructor.
    /// </summary>
    public LocalFileAdapter(FileTask initiator, LocalFileSystemLocation location) : base(initiator, location)
    {
        _localFileSystemLocation = location ?? throw new ArgumentNullException(nameof(location));
    }

    /// <summary>
    /// Copies each named file from this location into localDestinationFolder, checking first for a
    /// collision at the target and then for the source file's presence.
    /// </summary>
    protected override async Task DownloadFilesCore(string[] sourceFilenames, OnDownloadedFileExists onDownloadedFileExists, string localDestinationFolder)
    {
        for (var nFile = 0; nFile < sourceFilenames.Length; nFile++)
        {
            var sourceFile = sourceFilenames[nFile];

            // nFile is zero-based and the notifier displays it plus one, so the first of three
            // files shows as "1 of 3".
            NotifyDownloadFileProgress(sourceFile, nFile, sourceFilenames.Length);

            // Path.Combine keeps any subfolders in sourceFile under the destination, but if
            // sourceFile is rooted it returns sourceFile unchanged.
            var targetFileName = Path.Combine(localDestinationFolder, sourceFile); //the name we're writing this file under
            var sourceFilePath = GetFullLocalFilePath(sourceFile); //the location that is being downloaded from

            //collision check - DefaultCollisionResolution should've been resolved beforehand
            var resolution = await CheckForConflictsInteractive(file => Task.FromResult(!File.Exists(targetFileName)),
                new FileTaskConflict(FileTaskConflictType.DownloadedFileExistsAlready, GetDownloadedFileExistsMessage(sourceFile),
                    FileTaskChoice.Overwrite, FileTaskChoice.Skip, FileTaskChoice.Abort).WithPredefinedResolution(onDownloadedFileExists));

            // Resolutions without a case here, such as Overwrite, fall through to the next check.
            switch (resolution)
            {
                case FileTaskConflictResolution.Skip:
                    continue;
                case FileTaskConflictResolution.Abort:
                    return;
                case FileTaskConflictResolution.Fail:
                    throw new IOException(GetDownloadedFileExistsMessage(sourceFile));
            }
            
            //source existence check
            resolution = await CheckForConflictsInteractive(file => Task.FromResult(File.Exists(sourceFilePath)),
                new FileTaskConflict(FileTaskConflictType.DownloadedFileMissing, GetDownloadedFileMissingMessage(sourceFile),
                    FileTaskChoice.Ignore, FileTaskChoice.Abort));

            // If the source is present, or the conflict resolves to something other than Skip or
            // Abort, control reaches the copy.
            switch (resolution)
            {
                case FileTaskConflictResolution.Skip:
                    continue;
                case FileTaskConflictResolution.Abort:
                    return;
            }

            // The overwrite flag is true, so an existing target that got past the collision check
            // is replaced.
            File.Copy(sourceFilePath, targetFileName, true);
        }
    }

    protected override Task DownloadFileStreamCore(string remoteFileName, Stream targetStream)
    {
        throw new NotSupportedException(Localizer.Localize<ServerLinkAdapter>("Cannot download a file via stream from a local location"));
    }

    /// <summary>
    /// Both names are resolved through GetFullLocalFilePath, so relative names land in this
    /// location's folder.
    /// </summary>
    protected override async Task RenameFileCore(string oldFileName, string newFileName)
    {
        NotifyRenameFileProgress(oldFileName, newFileName);

        var oldFilePath = GetFullLocalFilePath(oldFileName);
        var newFilePath = GetFullLocalFilePath(newFileName);

        // A missing source is an error at once, before any conflict prompt, unlike the download
        // and delete loops.
        if (!File.Exists(oldFilePath))
        {
            throw new Exception(LOCAL_FILE_NOT_FOUND + oldFileName + NOT_FOUND_POSTFIX);
        }

        //check rename conflicts
        var resolution = await CheckForConflictsInteractive((_) => Task.FromResult(!File.Exists(newFilePath)),
            new FileTaskConflict(FileTaskConflictType.RenamedFileExistsAlready, GetRenamedFileExistsMessage(newFileName),
                FileTaskChoice.Overwrite, FileTaskChoice.Abort));

        //abort if left
        if (resolution == FileTaskConflictResolution.Abort)
        {
            return;
        }

        //else force rename
        await FileSystemUtil.ReplaceTargetFileWithTempFileAsync(newFilePath, oldFilePath,
            FileExistsOptionWithRename.HaltProjectExecution, Cancellation);
    }

    /// <summary>
    /// Deletes each named file. A missing file is routed through the DeletedFileMissing conflict,
    /// whose predefined resolution comes from onDeletedFileNotFound.
    /// </summary>
    protected override async Task DeleteFilesCore(string[] remoteFileNames, OnDeletedFileNotFound onDeletedFileNotFound)
    {
        for (var nFile = 0; nFile < remoteFileNames.Length; nFile++)
        {
            var remoteFileName = remoteFileNames[nFile];
            var fullFilePath = GetFullLocalFilePath(remoteFileName);

            NotifyDeleteFileProgress(remoteFileName, nFile, remoteFileNames.Length);

            var resolution = await CheckForConflictsInteractive((_) => Task.FromResult(File.Exists(fullFilePath)),
                new FileTaskConflict(FileTaskConflictType.DeletedFileMissing, GetDeletedFileMissingMessage(remoteFileName),
                    FileTaskChoice.Ignore, FileTaskChoice.Abort).WithPredefinedResolution(onDeletedFileNotFound));

            switch (resolution)
            {
                case FileTaskConflictResolution.Skip:
                    continue;
                case FileTaskConflictResolution.Abort:
                    return;
                case FileTaskConflictResolution.Fail:
                    throw new Exception(FAILED_DELETE + fullFilePath);
            }

            // Deletion goes through FileSystemUtil with the adapter's Cancellation token rather
            // than a single File.Delete call.
            await FileSystemUtil.DeleteFileWithSeveralAttemptsAsync(fullFilePath, Cancellation);
        }
    }

    /// <summary>
    /// Only the file name of each source path is kept, so every file lands directly in this
    /// location's folder. For example, "D:\out\a.txt" becomes "a.txt" under the partition root plus
    /// path, and destinationFolder is not used to build the target.
    /// </summary>
    protected override async Task UploadFilesCore(string[] sourceFilePaths, OnUploadedFileExists onUploadedFileExists, string destinationFolder)
    {
        for (var nFile = 0; nFile < sourceFilePaths.Length; nFile++)
        {
            var sourceFilePath = sourceFilePaths[nFile];
            var fileName = Path.GetFileName(sourceFilePath);
            var targetPath = GetFullLocalFilePath(fileName);

            NotifyUploadFileProgress(sourceFilePath, nFile, sourceFilePaths.Length);

            //collision check - DefaultCollisionResolution should've been resolved beforehand
            var resolution = await CheckForConflictsInteractive((_) => Task.FromResult(!File.Exists(targetPath)),
                new FileTaskConflict(FileTaskConflictType.UploadedFileExistsAlready, GetUploadedFileExistsMessage(sourceFilePath),
                    FileTaskChoice.Overwrite, FileTaskChoice.Skip, FileTaskChoice.Abort).WithPredefinedResolution(onUploadedFileExists));

            switch (resolution)
            {
                case FileTaskConflictResolution.Skip:
                    continue;
                case FileTaskConflictResolution.Abort:
                    return;
                case FileTaskConflictResolution.Fail:
                    throw new IOException(string.Format("File {0} already exists on remote storage", fileName));
                // FreeFileNameAsync is given a predicate that reports whether a candidate name is
                // already taken in this location, and the free name it returns replaces the target
                // path.
                case FileTaskConflictResolution.Rename:
                    targetPath = GetFullLocalFilePath(await FreeFileNameAsync(fileName, name => Task.FromResult(File.Exists(GetFullLocalFilePath(name)))));
                    break;
            }

            //upload to destination assuming it's previously fixed at AFM
            File.Copy(sourceFilePath, targetPath, true);
        }
    }

    /// <summary>
    /// Always throws, and GetCapabilities removes UploadFileViaStream to match.
    /// </summary>
    protected override Task UploadFileStreamCore(Stream sourceFileStream, string sourceFileName, OnUploadedFileExists onUploadedFileExists,
        string destinationFolderPath)
    {
        throw new NotSupportedException(Localizer.Localize<ServerLinkAdapter>("Cannot upload a file via stream from a local location"));
    }

    protected override Task DownloadFolderCore(ILocation sourceLocation, string sourceFolderPath, string localDestinationFolder, OnDownloadedFolderExists onDownloadedFolderExists)
    {
        throw new NotSupportedException();
    }

    protected override Task UploadFolderCore(ILocation sourceFolderLocation, string sourceFolderPath, OnUploadedFolderExists onUploadedFolderExists)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// folderName is combined with the location's root and path. An existing folder raises an error
    /// rather than being reused.
    /// </summary>
    protected override Task CreateFolderCore(string folderName)
    {
        var folderFullPath = Path.Combine(GetPartitionRootWithPath(), folderName);

        NotifyCreateFolderProgress(folderName);

        if (Directory.Exists(folderFullPath))
        {
            throw new Exception(DIRECTORY_NOT_FOUND + folderName + " already exists");
        }

        Directory.CreateDirectory(folderFullPath);

        return Task.CompletedTask;
    }

    protected override Task DeleteFolderCore(string folderName)
    {
        var folderFullPath = Path.Combine(GetPartitionRootWithPath(), folderName);

        NotifyDeleteFolderProgress(folderName);

        if (!Directory.Exists(folderFullPath))
        {
            throw new Exception(DIRECTORY_NOT_FOUND + folderName + " not found");
        }

        // The non-recursive Directory.Delete overload throws IOException when the folder still
        // holds files or subfolders.
        Directory.Delete(folderFullPath);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Both names resolve under the same root and path, so Directory.Move renames the folder or
    /// moves it within that tree.
    /// </summary>
    protected override Task RenameFolderCore(string oldFolderName, string newFolderName)
    {
        var folderOldFullPath = Path.Combine(GetPartitionRootWithPath(), oldFolderName);
        var folderNewFullPath = Path.Combine(GetPartitionRootWithPath(), newFolderName);

        NotifyRenameFolderProgress(oldFolderName, newFolderName);

        // The target is checked before the source, so when both checks fail the "already exists"
        // error is the one raised.
        if (Directory.Exists(folderNewFullPath))
        {
            throw new Exception(DIRECTORY_NOT_FOUND + newFolderName + " already exists");
        }

        if (!Directory.Exists(folderOldFullPath))
        {
            throw new Exception(DIRECTORY_NOT_FOUND + oldFolderName + " not found");
        }

        Directory.Move(folderOldFullPath, folderNewFullPath);

        return Task.CompletedTask;
    }

    /// <summary>
    /// The same folderName is resolved under this location and under destinationFolderLocation, and
    /// the tree is copied between them.
    /// </summary>
    protected override Task CopyFolderMatchingCore(ILocation destinationFolderLocation, string folderName,
        OnCopiedFileExists collisionOption)
    {
        var sourceFolderPath = Path.Combine(GetPartitionRootWithPath(), folderName);
        var destinationFolderPath = Path.Combine(GetPartitionRootWithPath(destinationFolderLocation), folderName);

        if (!Directory.Exists(sourceFolderPath))
        {
            throw new Exception(DIRECTORY_NOT_FOUND + sourceFolderPath + NOT_FOUND_POSTFIX);
        }

        NotifyCopyFolderProgress(folderName);

        // Reset before each copy, because the field keeps an Abort from any earlier run.
        _copyFolderAborted = false;
        // The recursion runs synchronously on the caller's thread, so the returned task is already
        // complete.
        CopyFolderLocal(new DirectoryInfo(sourceFolderPath), new DirectoryInfo(destinationFolderPath), collisionOption);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Copies the files of source first, then recurses into each subdirectory, creating destination
    /// folders as it goes.
    /// </summary>
    private void CopyFolderLocal(DirectoryInfo source, DirectoryInfo destination, OnCopiedFileExists predefinedCollisionResolution)
    {
        if (!source.Exists)
        {
            throw new DirectoryNotFoundException(DIRECTORY_NOT_FOUND + source.FullName);
        }

        //copy files
        var files = source.EnumerateFilesSafe();
        // The subdirectory list is taken in full before the destination is created, so a
        // destination nested inside the source is not itself picked up for copying.
        var dirs = source.EnumerateDirectoriesSafe().ToArray();
        
        // CreateDirectory does nothing when the folder already exists, so merging into an existing
        // tree works.
        Directory.CreateDirectory(destination.FullName);
        
        foreach (var file in files)
        {
            var fileFullYargetPath = Path.Combine(destination.FullName, file.Name);
            
            var fileExistsConflict = 
                new FileTaskConflict(FileTaskConflictType.CopiedFileExistsAlready, GetCopiedFileExistsMessage(fileFullYargetPath)
                    , FileTaskChoice.Overwrite, FileTaskChoice.Skip, FileTaskChoice.Abort)
                    .WithPredefinedResolution(predefinedCollisionResolution);
            
            // The conflict check returns a task, and .Result below waits for it synchronously
            // because this method is not async.
            var collisionResolution =
                CheckForConflictsInteractive((_) => Task.FromResult(!File.Exists(fileFullYargetPath)), fileExistsConflict);

            switch (collisionResolution.Result)
            {
                case FileTaskConflictResolution.Skip:
                    continue;
                case FileTaskConflictResolution.Abort:
                    // Setting the flag lets callers higher in the recursion stop as well, not just
                    // this level.
                    _copyFolderAborted = true;
                    return;
            }
            
            file.CopyTo(fileFullYargetPath, true);
        }

        //copy folders
        foreach (var subdirectory in dirs)
        {
            var subdirectoryTargetPath = Path.Combine(destination.FullName, subdirectory.Name);
            CopyFolderLocal(subdirectory, new DirectoryInfo(subdirectoryTargetPath), predefinedCollisionResolution);
            // Checked after each subdirectory so an Abort deep in the tree stops the remaining
            // siblings and every parent level.
            if (_copyFolderAborted)
            {
                return;
            }
        }
    }

    /// <summary>
    /// Copies each listed file into the folder of destinationLocation. Only the file name is kept,
    /// so "C:\a\b.txt" goes to "&lt;target root and path&gt;\b.txt".
    /// </summary>
    protected override async Task CopyListOfFilesMatchingCore(ILocation destinationLocation, string[] sourceFilePaths,
        OnCopiedFileExists collisionOption)
    {
        for (var nFile = 0; nFile < sourceFilePaths.Length; nFile++)
        {
            var sourceFilePath = sourceFilePaths[nFile];
            // Recomputed for each file but depends only on destinationLocation, so it is the same
            // value each time.
            var targetFolder = GetPartitionRootWithPath(destinationLocation);
            var targetPath = Path.Combine(targetFolder, Path.GetFileName(sourceFilePath));

            // Copy progress is reported through the upload notifier, so the status reads
            // "Uploading file n of total".
            NotifyUploadFileProgress(sourceFilePath, nFile, sourceFilePaths.Length);

            //collision check - DefaultCollisionResolution should've been resolved beforehand
            var resolution = await CheckForConflictsInteractive((_) => Task.FromResult(!File.Exists(targetPath)),
                new FileTaskConflict(FileTaskConflictType.CopiedFileExistsAlready, GetCopiedFileExistsMessage(sourceFilePath),
                    FileTaskChoice.Overwrite, FileTaskChoice.Skip, FileTaskChoice.Abort).WithPredefinedResolution(collisionOption));

            switch (resolution)
            {
                case FileTaskConflictResolution.Skip:
                    continue;
                case FileTaskConflictResolution.Abort:
                    return;
            }

            //upload to destination assuming it's previously fixed at AFM
            File.Copy(sourceFilePath, targetPath, true);
        }
    }

    /// <summary>
    /// Names are resolved to full paths first. Collision handling, progress per file and
    /// cancellation are passed to ZipArchiveUtil.
    /// </summary>
    protected override async Task ZipFilesCore(string[] fileNames, string resultingArchiveName, ZipFileCollisionResolution collisionResolution)
    {
        var localFilePaths = fileNames.Select(GetFullLocalFilePath).ToArray();
        var zipFilePath = GetFullLocalFilePath(resultingArchiveName);

        await ZipArchiveUtil.ZipListOfFilesAsync(localFilePaths, collisionResolution, zipFilePath, NotifyZipFileProgress, Cancellation);
    }

    protected override async Task ZipFolderCore(string folderName, string resultingArchiveName)
    {
        var folderPath = GetFullLocalFilePath(folderName);
        var zipFilePath = GetFullLocalFilePath(resultingArchiveName);

        NotifyZipFolderProgress(folderName);
        //zipping in this case is done in a background task to prevent the main thread from blocking for potentially
        //lengthy file operations
        await Task.Run(() =>
        {
            ZipArchiveUtil.ZipFolder(folderPath, zipFilePath, Cancellation, false);
        });
    }

    /// <summary>
    /// A null destinationFolder becomes an empty string, which is not rooted and resolves to the
    /// location's own folder, so the archive unpacks there.
    /// </summary>
    protected override async Task UnzipFileCore(string archiveFileName, string destinationFolder, FileExistsOptionWithRename collisionOption)
    {
        var archiveFilePath = GetFullLocalFilePath(archiveFileName);
        var targetFolderPath = GetFullLocalFilePath(destinationFolder ?? string.Empty);
        var originalCollisionOption = collisionOption;

        NotifyUnzipFileProgress(archiveFileName);

        // Runs on a thread-pool thread like ZipFolderCore. When the archive has several entries,
        // the util is asked to create a subfolder for them.
        await Task.Run(() => 
            ZipArchiveUtil.UnzipFile(archiveFilePath, targetFolderPath
            , andCreateSubfolderIfArchiveHasSeveralEntries: true
            , replaceExistingFile: originalCollisionOption)
        );
    }

    /// <summary>
    /// Takes the partition name of the given location, or of this adapter's location when none is
    /// given. It must be non-blank, must exist, and must equal its own path root, for example
    /// "C:\", so a value such as "C:\data" is rejected.
    /// </summary>
    private string GetLocalPartitionRoot(ILocation location = null)
    {
        var root = (location ?? _localFileSystemLocation).Partition.Name;

        if (string.IsNullOrWhiteSpace(root))
        {
            throw new Exception("Partition root is blank");
        }

        if (!Directory.Exists(root))
        {
            throw new Exception("Partition root directory does not exist");
        }

        if (Path.GetPathRoot(root) != root)
        {
            throw new Exception("Partition root actually seems to be a path");
        }

        return root;
    }

    /// <summary>
    /// Relative names go under the partition root plus path and are normalised by GetFullPath. For
    /// example, with root "C:\" and path "in", "a.txt" becomes "C:\in\a.txt". Rooted input is
    /// returned unchanged, without the root check.
    /// </summary>
    private string GetFullLocalFilePath(string fileNameOrRelativePath)
    {
        if (!Path.IsPathRooted(fileNameOrRelativePath))
        {
            return Path.GetFullPath(Path.Combine(GetPartitionRootWithPath(), fileNameOrRelativePath));
        }

        return fileNameOrRelativePath;
    }

    /// <summary>
    /// Path selection order: the explicit path, then the location's Path, then empty. For example,
    /// with root "C:\" and location path "in", a null path gives "in", which does not start with
    /// "C:\", so it becomes "C:\in". A path already starting with the root, such as "C:\in\x", is
    /// kept as is.
    /// </summary>
    private string GetPartitionRootWithPath(string path, ILocation otherLocation)
    {
        var location = (otherLocation ?? _localFileSystemLocation);
        var otherPath = path ?? location.Path ?? string.Empty;
        
        // The root comes from otherLocation, which falls back to the adapter's own location inside
        // GetLocalPartitionRoot, so it matches the location chosen above.
        var fullPath = GetLocalPartitionRoot(otherLocation);
        
        if (!otherPath.StartsWith(fullPath))
        {
            //if othePath contains a drive letter (D:\example\thepath) or is absolute starting with slash (/example/thepath) we do not expand it
            //otherwise, the folder looks wrong
            otherPath = Path.Combine(fullPath, location.Path ?? String.Empty);
        }
        
        return Path.GetFullPath(otherPath);
    }

    private string GetPartitionRootWithPath(ILocation otherLocation = null)
    {
        return GetPartitionRootWithPath(null, otherLocation);
    }

    /// <summary>
    /// Lists the immediate files and folders of the source location's folder without recursing.
    /// Files are added before folders.
    /// </summary>
    protected override Task<ListCloudFilesResult> ListCore()
    {
        var listResult = new ListCloudFilesResult
        {
            Path = SourceLocation.Path
        };

        if (!ValidationUtil.IsValidWindowsPath(SourceLocation.Path))
        {
            throw new Exception("This is not a valid Windows path.");
        }

        //allow only "inside" relative paths, cannot pull files from other stuff unless made aboslute
        //lest exceptions are thrown (not here, but rather creating a server link adapter)
        var path = GetPartitionRootWithPath(SourceLocation.Path, null);

        //if the full path is not a directory, we can return nothing from here
        if (!Directory.Exists(path))
        {
            throw new Exception("The directory indicated doesn't exist or isn't visible by the calling process.");
        }

        var di = new DirectoryInfo(path);

        //otherwise report what the folder has in it
        foreach (var file in di.EnumerateFilesSafe())
        {
            // Id and Path both hold the full local path. Times are read in UTC and converted to
            // local time, and the extension is stored without its leading dot.
            listResult.Files.Add(new CloudFileInfo
            {
                Name = file.Name,
                Id = file.FullName,
                IsHidden = (file.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden,
                Extension = file.Extension.RemoveIfStartsWith("."),
                NameWithoutExtension = NixBasedPathUtil.GetFileNameWithoutExtension(file.Name, file.Extension),
                FileSizeBytes = file.Length,
                LastModified = file.LastWriteTimeUtc.ToLocalTime(),
                MimeType = MimeTypes.GetMimeType(file.Extension),
                Created = file.CreationTimeUtc.ToLocalTime(),
                Path = file.FullName
            });
        }

        foreach (var dir in di.EnumerateDirectoriesSafe())
        {
            listResult.Folders.Add(new CloudFolderInfo
            {
                Name = dir.Name,
                LastModified = dir.LastWriteTimeUtc.ToLocalTime(),
                IsHidden = (dir.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden,
                Path = dir.FullName,
                Id = dir.FullName,
            });
        }

        return Task.FromResult(listResult);
    }

    /// <summary>
    /// Starts from the base set, then removes the stream capabilities whose methods throw here and
    /// adds the zip, unzip and matching-copy operations.
    /// </summary>
    public override async Task<ISet<FileManagerCapability>> GetCapabilities(
        CancellationToken cancellationToken)
    {
        var caps = await base.GetCapabilities(cancellationToken);

        caps.Remove(FileManagerCapability.DownloadFilesViaStream);
        caps.Remove(FileManagerCapability.UploadFileViaStream);

        //some capabilities are only for local paths
        caps.Add(FileManagerCapability.ZipFiles);
        caps.Add(FileManagerCapability.ZipFolder);
        caps.Add(FileManagerCapability.UnzipFile);
        caps.Add(FileManagerCapability.CopyFolderMatching);
        caps.Add(FileManagerCapability.CopyListOfFilesMatching);

        return caps;
    }

    public override void Dispose()
    {
    }

    #region Notifications

    /// <summary>
    /// The cast requires Initiator to implement IHasFileTaskStatus, and ?. only skips the call when
    /// Initiator is null. The status line shows nFile plus one, while the progress object receives
    /// the zero-based index.
    /// </summary>
    protected override void NotifyUploadFileProgress(string fileName, int nFile, int nTotal)
    {
        ((IHasFileTaskStatus)Initiator)?.SetStatus(string.Format(Localizer.Localize<FileManagerAdapter>("Uploading file {0} of {1}"), nFile + 1, nTotal));
        ((IHasFileTaskStatus)Initiator)?.NotifyProgressChanged(FileTaskUploadProgress.ForFile(fileName, nFile, nTotal));
    }

    protected override void NotifyDownloadFileProgress(string remoteFilename, int nFile, int nTotal)
    {
        ((IHasFileTaskStatus)Initiator)?.SetStatus(string.Format(Localizer.Localize<FileManagerAdapter>("Downloading file {0} of {1}"), nFile + 1, nTotal));
        ((IHasFileTaskStatus)Initiator)?.NotifyProgressChanged(FileTaskDownloadProgress.ForFile(remoteFilename, nFile, nTotal));
    }

    /// <summary>
    /// Passed to ZipArchiveUtil as a callback, so the counts come from the util, not from a loop in
    /// this class.
    /// </summary>
    private void NotifyZipFileProgress(string fileName, int nFile, int nTotal)
    {
        ((IHasFileTaskStatus)Initiator)?.SetStatus(string.Format(Localizer.Localize<FileManagerAdapter>("Zipping file {0} of {1}"), nFile + 1, nTotal));
        ((IHasFileTaskStatus)Initiator)?.NotifyProgressChanged(FileTaskZipProgress.ForFile(fileName, nFile, nTotal));
    }

    private void NotifyZipFolderProgress(string folderName)
    {
        ((IHasFileTaskStatus)Initiator)?.SetStatus(string.Format(Localizer.Localize<FileManagerAdapter>("Zipping folder {0}"), folderName));
        ((IHasFileTaskStatus)Initiator)?.NotifyProgressChanged(FileTaskZipProgress.ForFolder(folderName));
    }

    private void NotifyUnzipFileProgress(string fileName)
    {
        ((IHasFileTaskStatus)Initiator)?.SetStatus(string.Format(Localizer.Localize<FileManagerAdapter>("Unzipping {0}"), fileName));
        ((IHasFileTaskStatus)Initiator)?.NotifyProgressChanged(FileTaskUnzipProgress.ForFile(fileName));
    }

    /// <summary>
    /// Each message reduces the given path to its file name with NixBasedPathUtil before inserting
    /// it into the localized text.
    /// </summary>
    protected override string GetDownloadedFileMissingMessage(string fileName)
    {
        return string.Format(Localizer.Localize<FileManagerAdapter>("File {0} not found at agent"), NixBasedPathUtil.GetFileNameWithExtension(fileName));
    }

    protected override string GetDownloadedFileExistsMessage(string fileName)
    {
        // The format string is ServerLinkAdapter's shared constant, localized under
        // FileManagerAdapter.
        return string.Format(Localizer.Localize<FileManagerAdapter>(ServerLinkAdapter.FILE_EXISTS_ON_CLIENT_STR), NixBasedPathUtil.GetFileNameWithExtension(fileName));
    }

    protected override string GetUploadedFileExistsMessage(string fileName)
    {
        return string.Format(Localizer.Localize<FileManagerAdapter>("File {0} already exists at agent"), NixBasedPathUtil.GetFileNameWithExtension(fileName));
    }

    protected override string GetCopiedFileExistsMessage(string fileName)
    {
        return string.Format(Localizer.Localize<FileManagerAdapter>("File {0} already exists at agent"), NixBasedPathUtil.GetFileNameWithExtension(fileName));
    }
    #endregion
}
