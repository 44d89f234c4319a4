/*
 * Serves the agent file-system contract inside the server's own process. Each method does its work
 * synchronously on the calling thread and then returns a task that is already complete. Plain
 * file, directory and path operations go straight to the System.IO.Abstractions file system.
 * Listing, hiding, drive, lock and writability queries go to the file-system agent provider.
 * Access audits, path mapping, folder comparison and file lookup go to their own services. The
 * class keeps no state between calls beyond its injected dependencies, so the methods can be
 * called in any order.
 */
using System.IO.Abstractions;

using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using Morph.Server.BusinessLogic.Services.ComputingAgentsProviders.Model;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.DriveMapping;

namespace Morph.Server.BusinessLogic.ComputingAgents.InProcComputingAgentProxy;

/// <summary>
/// Exceptions from the underlying calls are thrown straight out of each method rather than stored
/// in the returned task, because PushFileCreateStream is the only async method here.
/// </summary>
internal class AgentFileSystem : 
    IAgentFileSystem
{
    private readonly IFileSystem _fileSystem;
    private readonly IFileSystemAgentProvider _fileSystemAgentProvider;
    private readonly IAccessAuditService _accessAuditService;
    private readonly IFilePathMapper _filePathMapper;
    private readonly IFolderCompareUtility _folderCompareUtility;
    private readonly Services.FilesLookup.IFilesLookupUtility _filesLookupUtility;
    private readonly IJobRegistrationService _jobRegistrationService;

    public AgentFileSystem (
        IFileSystem fileSystem,
        IFileSystemAgentProvider fileSystemAgentProvider, 
        IAccessAuditService accessAuditService,
        IFilePathMapper filePathMapper,
        IFolderCompareUtility folderCompareUtility,
        Services.FilesLookup.IFilesLookupUtility filesLookupUtility,
        IJobRegistrationService jobRegistrationService)
    {
        _fileSystem = fileSystem;
        _fileSystemAgentProvider = fileSystemAgentProvider;
        _accessAuditService = accessAuditService;
        _filePathMapper = filePathMapper;
        _folderCompareUtility = folderCompareUtility;
        _filesLookupUtility = filesLookupUtility;
        _jobRegistrationService = jobRegistrationService;
    }

    public Task<DirectoryBrowseResult> BrowseDirectoryAsync (string dirPath, bool includeHidden, CancellationToken cancellationToken = default)
    {
        return Task.FromResult (_fileSystemAgentProvider.BrowseDirectory (dirPath, includeHidden));
    }

    public Task<DirectoryMetadata> DirectoryCreateDirectoryAsync(string directoryPath, CancellationToken cancellationToken = default)
    {
        return Task.FromResult (_fileSystemAgentProvider.DirectoryCreateDirectory (directoryPath));
    }

    public Task DirectoryDeleteAsync(string dirPath, CancellationToken cancellationToken = default)
    {
        // Directory.Delete without the recursive flag removes only an empty directory. It throws
        // IOException if the directory still holds entries.
        _fileSystem.Directory.Delete (dirPath);

        return Task.CompletedTask;
    }

    public Task<bool> DirectoryHideAsync(string dirPath, CancellationToken cancellationToken = default)
    {
        return Task.FromResult (_fileSystemAgentProvider.DirectoryHide (dirPath));
    }

    public Task<bool> DirectoryUnhideAsync(string dirPath, CancellationToken cancellationToken = default)
    {
        return Task.FromResult (_fileSystemAgentProvider.DirectoryUnhide (dirPath));
    }

    public Task FileDeleteAsync(string filePath, CancellationToken cancellationToken = default)
    {
        _fileSystem.File.Delete (filePath);

        return Task.CompletedTask;
    }

    public Task<bool> DirectoryExistsAsync(string dirPath, CancellationToken cancellationToken = default)
    {
        return Task.FromResult (_fileSystem.Directory.Exists (dirPath));
    }

    public Task<string[]> DirectoryGetDirectoriesAsync(string path, bool includeHidden, CancellationToken cancellationToken = default)
    {
        return Task.FromResult (_fileSystemAgentProvider.DirectoryGetDirectories (path, includeHidden));
    }

    public Task<string[]> DirectoryGetFilesAsync(string path, string mask, bool includeHidden, CancellationToken cancellationToken = default)
    {
        return Task.FromResult (_fileSystemAgentProvider.DirectoryGetFiles (path, mask, includeHidden));
    }

    public Task<string[]> DirectoryGetFilesRecursiveAsync(string path, string mask, CancellationToken cancellationToken = default)
    {
        return Task.FromResult (_fileSystemAgentProvider.DirectoryGetFilesRecursive (path, mask));
    }

    public Task<AgentFileInfoBase[]> DirectoryGetFilesInfoAsync (string rootFolder, string[] searchPatterns, bool searchAllDirs, CancellationToken cancellationToken = default)
    {
        // Each search pattern is enumerated on its own and the results are concatenated, so a file
        // matching two patterns appears twice. For example, patterns "*.csv" and "a*" over a
        // folder holding a.csv yield a.csv twice. searchAllDirs switches between the top folder
        // only and all subfolders. The list is sorted by full path, and an empty pattern array
        // yields an empty array.
        var files = searchPatterns
            .SelectMany (
                mask => _fileSystem.DirectoryInfo.FromDirectoryName (rootFolder).EnumerateFiles (mask, searchAllDirs
                    ? System.IO.SearchOption.AllDirectories
                    : System.IO.SearchOption.TopDirectoryOnly))
            .OrderBy (x => x.FullName)
            .Select (x => new InProcAgentFile (x))
            .ToArray<AgentFileInfoBase>();

        return Task.FromResult (files);
    }

    public Task FileCreateEmptyAsync(string filePath, CancellationToken cancellationToken = default)
    {
        // File.Create makes the file or truncates an existing one to zero length. Disposing the
        // returned stream at once releases the handle, so later calls can open the file.
        _fileSystem.File.Create (filePath).Dispose();

        return Task.CompletedTask;
    }

    public Task<bool> FileExistsAsync(string filePath, CancellationToken cancellationToken = default)
    {
        return Task.FromResult (_fileSystem.File.Exists (filePath));
    }

    public Task<DriveMetadata> GetDriveMetadataAsync (string drivePath, CancellationToken cancellationToken = default)
    {
        return Task.FromResult (_fileSystemAgentProvider.GetDriveMetaData (drivePath));
    }

    public Task<AgentFileInfoBase> GetFileInfoAsync (string filePath, CancellationToken cancellationToken = default)
    {
        // Wraps the file info without checking that the file exists.
        return Task.FromResult<AgentFileInfoBase> (new InProcAgentFile (_fileSystem.FileInfo.FromFileName (filePath)));
    }

    public Task<AgentDirectoryInfoBase> GetDirectoryInfoAsync (string directoryPath, CancellationToken cancellationToken = default)
    {
        return Task.FromResult<AgentDirectoryInfoBase> (new InProcAgentDirectoryInfo (_fileSystem.DirectoryInfo.FromDirectoryName (directoryPath)));
    }

    public Task<string> PathGetFileNameAsync(string path, CancellationToken cancellationToken = default)
    {
        return Task.FromResult (_fileSystem.Path.GetFileName (path));
    }

    public Task<string> PathGetFullPathAsync(string path, CancellationToken cancellationToken = default)
    {
        return Task.FromResult (_fileSystem.Path.GetFullPath (path));
    }

    public Task<string[]> GetLongPathNamesAsync (string[] physicalPath, CancellationToken cancellationToken = default)
    {
        if (physicalPath == null)
        {
            // Only a null array is rejected. Otherwise each path goes to the provider in order, so
            // the result has one entry per input at the same index.
            throw new ArgumentNullException (nameof (physicalPath));
        }

        return Task.FromResult (physicalPath.Select (_fileSystemAgentProvider.GetLongPathName).ToArray());
    }

    public Task<string> PathGetPathRootAsync(string selected, CancellationToken cancellationToken = default)
    {
        return Task.FromResult (_fileSystem.Path.GetPathRoot (selected));
    }

    public Task<bool> IsFileLockedAsync (string filePath, CancellationToken cancellationToken = default)
    {
        return Task.FromResult (_fileSystemAgentProvider.IsFileLocked (filePath));
    }

    public Task<bool> PathIsPathRootedAsync(string selected, CancellationToken cancellationToken = default)
    {
        return Task.FromResult (_fileSystem.Path.IsPathRooted (selected));
    }

    public Task<string> MapPathAsync (string basePath, string relativePath, CancellationToken cancellationToken = default)
    {
        return Task.FromResult (_filePathMapper.Map (basePath, relativePath));
    }

    public Task DirectoryMoveAsync(string sourceDirName, string destDirName, CancellationToken cancellationToken = default)
    {
        // Directory.Move throws if the destination already exists.
        _fileSystem.Directory.Move (sourceDirName, destDirName);

        return Task.CompletedTask;
    }

    public Task FileMoveAsync(string sourceFilePath, string destFilePath, CancellationToken cancellationToken = default)
    {
        // File.Move without an overwrite flag throws if the destination file already exists.
        _fileSystem.File.Move (sourceFilePath, destFilePath);

        return Task.CompletedTask;
    }

    public Task<string> PathCombineAsync(string path1, string path2, CancellationToken cancellationToken = default)
    {
        // Path.Combine returns path2 alone when path2 is rooted. For example, combining "data"
        // with "/tmp/x" gives "/tmp/x".
        return Task.FromResult (_fileSystem.Path.Combine (path1, path2));
    }

    public async Task PushFileCreateStream (string destFileFileName, Stream inputStream, CancellationToken cancellationToken)
    {
        if (inputStream == null)
        {
            // Because the method is async, this exception ends up in the returned task instead of
            // being thrown at the call site.
            throw new ArgumentNullException (nameof (inputStream));
        }

        // Creates or truncates the destination, then copies with an 81920-byte buffer, which is
        // also the CopyToAsync default. If the copy is cancelled or fails, the bytes already
        // written stay in the file when the stream closes.
        using var fileStream = _fileSystem.File.Create (destFileFileName);
        await inputStream.CopyToAsync (fileStream, 81920, cancellationToken);
    }

    public Task<bool> IsDirectoryWritableAsync(string dir, CancellationToken cancellationToken = default)
    {
        return Task.FromResult (_fileSystemAgentProvider.IsDirectoryWritable (dir));
    }

    public Task<DriveInfoItem[]> GetDrivesAsync(CancellationToken cancellationToken = default)
    {
        return Task.FromResult (_fileSystemAgentProvider.GetDrives());
    }

    public Task<AccessAuditResult> AuditFileAccessAsync(string fullPath, bool checkWrite, CancellationToken cancellationToken = default)
    {
        return Task.FromResult (_accessAuditService.AuditFileAccess (fullPath, checkWrite));
    }

    public Task<AccessAuditResult> AuditDirectoryAccessAsync (string fullPath, bool checkWrite, CancellationToken cancellationToken = default)
    {
        return Task.FromResult (_accessAuditService.AuditDirectoryAccess (fullPath, checkWrite));
    }

    public Task<FolderCompareResult> CompareFolders(string fullBasePath, string fullNewPath, CancellationToken cancellationToken)
    {
        // The token is handed on to the comparison utility, so the comparison itself can observe
        // cancellation while it runs.
        return Task.FromResult (_folderCompareUtility.Compare (fullBasePath, fullNewPath, cancellationToken));
    }

    public Task<Services.FilesLookup.FilesLookupResult> FilesLookup (Services.FilesLookup.FilesLookupRequest request, Model.PagingConfiguration pagingConfiguration, CancellationToken cancellationToken)
    {
        if (request == null)
        {
            // Only the request is null-checked; pagingConfiguration goes to the lookup utility as
            // given.
            throw new ArgumentNullException (nameof (request));
        }

        return Task.FromResult (_filesLookupUtility.Lookup (request, pagingConfiguration, cancellationToken));
    }
}
