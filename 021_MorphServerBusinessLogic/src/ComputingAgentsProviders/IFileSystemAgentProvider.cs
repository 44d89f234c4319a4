/*
 * File-system operations through an agent: browsing and listing directories with or without hidden
 * entries, and drive metadata and lists. It also creates, hides and unhides directories, resolves
 * long path names, and reports free space, file locks and writability.
 */
using Morph.Server.BusinessLogic.Services.ComputingAgentsProviders.Model;
using Morph.Server.FSLogic.Models.DriveMapping;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders;

public interface IFileSystemAgentProvider
{
    DirectoryBrowseResult BrowseDirectory(string dirPath, bool includeHidden);

    DriveMetadata GetDriveMetaData(string drivePath);

    DirectoryMetadata DirectoryCreateDirectory(string directoryPath);

    string[] DirectoryGetDirectories(string dirPath, bool includeHidden);

    string[] DirectoryGetFiles(string dirPath, string mask, bool includeHidden);

    /// <summary>
    /// The recursive listing takes no includeHidden flag, unlike the other listing methods.
    /// </summary>
    string[] DirectoryGetFilesRecursive(string dirPath, string mask);

    string GetLongPathName(string physicalPath);

    ulong GetFreeBytesAvailable(string path);

    bool IsFileLocked(string filePath);

    bool IsDirectoryWritable(string path);

    bool DirectoryHide(string dirPath);

    bool DirectoryUnhide(string dirPath);

    DriveInfoItem[] GetDrives();
}
