/*
 * Asynchronous file-system operations on a computing agent, extending a base contract: pushing a
 * stream into a file, comparing folders, paged lookups, file, directory and drive metadata,
 * create, move, delete, hide and browse, existence checks, listings, path helpers and access
 * audits. Every member returns a task, so each call, even plain path string work, must be awaited.
 * Most members make the cancellation token optional; the first three require it.
 */
using System.IO;
using System.Security.AccessControl;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Services.ComputingAgentsProviders.Model;
using Morph.Server.BusinessLogic.Services.FilesLookup;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Interfaces;


namespace Morph.Server.BusinessLogic.Services.ComputingAgents;

public interface IAgentFileSystem : IAgentFileSystemBase
{
    /// <summary>
    /// Pushes inputStream to destFileFileName; there is no default token, so callers must pass one
    /// explicitly.
    /// </summary>
    Task PushFileCreateStream(string destFileFileName, Stream inputStream, CancellationToken cancellationToken);
    /// <summary>
    /// Compares two full paths, base against new, and returns a FolderCompareResult.
    /// </summary>
    Task<FolderCompareResult> CompareFolders(string fullBasePath, string fullNewPath, CancellationToken cancellationToken);
    
    /// <summary>
    /// Takes a lookup request plus a PagingConfiguration, so both shape the FilesLookupResult.
    /// </summary>
    Task<FilesLookupResult> FilesLookup(FilesLookupRequest request, PagingConfiguration pagingConfiguration, CancellationToken cancellationToken);

    /// <summary>
    /// Metadata for a single file, directory or drive; each call returns a model object, not a
    /// bool.
    /// </summary>
    Task<AgentFileInfoBase> GetFileInfoAsync(string filePath, CancellationToken cancellationToken = default);
    Task<AgentDirectoryInfoBase> GetDirectoryInfoAsync(string directoryPath, CancellationToken cancellationToken = default);
    Task<DriveMetadata> GetDriveMetadataAsync(string drivePath, CancellationToken cancellationToken = default);

    /// <summary>
    /// Reports whether the file is locked; a true or false answer can go stale before the caller
    /// acts on it.
    /// </summary>
    Task<bool> IsFileLockedAsync(string filePath, CancellationToken cancellationToken = default);
    Task FileCreateEmptyAsync(string filePath, CancellationToken cancellationToken = default);
    Task FileDeleteAsync(string filePath, CancellationToken cancellationToken = default);
    /// <summary>
    /// Move the file in the remote file system
    /// </summary>
    Task FileMoveAsync(string sourceFilePath, string destFilePath, CancellationToken cancellationToken = default);

    /// <summary>
    /// Create directory
    /// </summary>
    Task<DirectoryMetadata> DirectoryCreateDirectoryAsync(string directoryPath, CancellationToken cancellationToken = default);

    /// <summary>
    /// Move directory in the agent file system
    /// </summary>
    Task DirectoryMoveAsync(string sourceDirName, string destDirName, CancellationToken cancellationToken = default);

    /// <summary>
    /// Get folder files metadata
    /// </summary>
    Task<AgentFileInfoBase[]> DirectoryGetFilesInfoAsync(string rootFolder, string[] searchPatterns, bool searchAllDirs,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Delete directory in the agent file system
    /// </summary>
    Task DirectoryDeleteAsync(string dirPath, CancellationToken cancellationToken = default);
    /// <summary>
    /// Hide a directory in the agent file system
    /// </summary>
    Task<bool> DirectoryHideAsync(string dirPath, CancellationToken cancellationToken = default);
    /// <summary>
    /// Unhide a directory in the agent file system
    /// </summary>
    Task<bool> DirectoryUnhideAsync(string dirPath, CancellationToken cancellationToken = default);

    /// <summary>
    /// Browse a directory in the agent file system
    /// </summary>
    Task<DirectoryBrowseResult> BrowseDirectoryAsync(
        string dirPath,
        bool includeHidden,
        CancellationToken cancellationToken = default);

    // DirectoryExists
    Task<bool> DirectoryExistsAsync(string dirPath, CancellationToken cancellationToken = default);
    Task<bool> FileExistsAsync(string filePath, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes and returns string arrays, so many paths are resolved in one call.
    /// </summary>
    Task<string[]> GetLongPathNamesAsync(string[] physicalPath, CancellationToken cancellationToken = default);
    /// <summary>
    /// Non-recursive listing with a mask and a hidden-entry switch; the recursive variant below has
    /// no includeHidden flag.
    /// </summary>
    Task<string[]> DirectoryGetFilesAsync(string path, string mask, bool includeHidden, CancellationToken cancellationToken = default);
    Task<string[]> DirectoryGetFilesRecursiveAsync(string path, string mask, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns subdirectory paths as strings, whereas DirectoryGetFilesInfoAsync above returns
    /// metadata objects.
    /// </summary>
    Task<string[]> DirectoryGetDirectoriesAsync(string path, bool includeHidden, CancellationToken cancellationToken = default);

    /// <summary>
    /// Path helpers named after System.IO.Path operations but declared asynchronous, so mapping,
    /// combining, rooting and full-path results all arrive as tasks.
    /// </summary>
    Task<string> MapPathAsync(string basePath, string relativePath, CancellationToken cancellationToken = default);
    Task<string> PathGetFullPathAsync(string path, CancellationToken cancellationToken = default);
    Task<string> PathGetFileNameAsync(string path, CancellationToken cancellationToken = default);
    Task<bool> PathIsPathRootedAsync(string selected, CancellationToken cancellationToken = default);
    Task<string> PathGetPathRootAsync(string selected, CancellationToken cancellationToken = default);
    Task<string> PathCombineAsync(string path1, string path2, CancellationToken cancellationToken = default);
    /// <summary>
    /// Writability check returns a bool, while the two audit calls return an AccessAuditResult and
    /// take checkWrite as a flag.
    /// </summary>
    Task<bool> IsDirectoryWritableAsync(string dir, CancellationToken cancellationToken = default);
    Task<AccessAuditResult> AuditFileAccessAsync(string fullPath, bool checkWrite, CancellationToken cancellationToken = default);
    Task<AccessAuditResult> AuditDirectoryAccessAsync(string fullPath, bool checkWrite, CancellationToken cancellationToken = default);
}
