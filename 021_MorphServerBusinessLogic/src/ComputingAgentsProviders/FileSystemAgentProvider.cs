using System;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using Morph.Server.BusinessLogic.Services.ComputingAgentsProviders.Model;
using Morph.Server.FSLogic.Models.DriveMapping;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders;

/// <summary>
/// The agent's own file system operations: folder listings that leave out hidden entries unless
/// asked, drives and their free space, and the checks the file services make before writing.
/// Windows-only, as the agent registers it (long path names, hidden folders, drive letters).
/// </summary>
[SupportedOSPlatform("windows")]
public class FileSystemAgentProvider : IFileSystemAgentProvider
{
    private readonly IFileSystem _fileSystem;

    public FileSystemAgentProvider(IFileSystem fileSystem)
    {
        _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
    }

    public DirectoryBrowseResult BrowseDirectory(string dirPath, bool includeHidden)
    {
        var directory = _fileSystem.DirectoryInfo.New(dirPath);
        if (!directory.Exists)
        {
            throw new DirectoryNotFoundException($"Folder '{dirPath}' not found.");
        }

        var result = new DirectoryBrowseResult
        {
            IsCurrentFolderHidden = IsHidden(directory.Attributes)
        };

        foreach (var folder in directory.EnumerateDirectories())
        {
            if (includeHidden || !IsHidden(folder.Attributes))
            {
                result.Folders.Add(new FolderItem(folder.Name, folder.LastAccessTimeUtc, folder.LastWriteTimeUtc, IsHidden(folder.Attributes)));
            }
        }

        foreach (var file in directory.EnumerateFiles())
        {
            if (includeHidden || !IsHidden(file.Attributes))
            {
                result.Files.Add(new FileItem(file.Name, file.Extension, file.LastAccessTimeUtc, file.LastWriteTimeUtc, file.Length, IsHidden(file.Attributes)));
            }
        }

        return result;
    }

    public DriveMetadata GetDriveMetaData(string drivePath)
    {
        return new DriveMetadata { FreeBytesAvailable = GetFreeBytesAvailable(drivePath) };
    }

    public DirectoryMetadata DirectoryCreateDirectory(string directoryPath)
    {
        _fileSystem.Directory.CreateDirectory(directoryPath);
        return new DirectoryMetadata { DirectoryExists = _fileSystem.Directory.Exists(directoryPath) };
    }

    public string[] DirectoryGetDirectories(string dirPath, bool includeHidden)
    {
        return _fileSystem.Directory.GetDirectories(dirPath)
            .Where(path => includeHidden || !IsHidden(_fileSystem.File.GetAttributes(path)))
            .ToArray();
    }

    public string[] DirectoryGetFiles(string dirPath, string mask, bool includeHidden)
    {
        return _fileSystem.Directory.GetFiles(dirPath, mask)
            .Where(path => includeHidden || !IsHidden(_fileSystem.File.GetAttributes(path)))
            .ToArray();
    }

    public string[] DirectoryGetFilesRecursive(string dirPath, string mask)
    {
        return _fileSystem.Directory.GetFiles(dirPath, mask, SearchOption.AllDirectories);
    }

    /// <summary>
    /// Expands 8.3 short names in an existing path; a path Windows cannot expand is returned as given.
    /// </summary>
    public string GetLongPathName(string physicalPath)
    {
        // Short names are a Windows file system feature: elsewhere every path is its long name.
        if (!OperatingSystem.IsWindows())
        {
            return physicalPath;
        }

        var buffer = new StringBuilder(1024);
        var length = NativeMethods.GetLongPathName(physicalPath, buffer, buffer.Capacity);
        if (length > buffer.Capacity)
        {
            buffer.Capacity = (int)length;
            length = NativeMethods.GetLongPathName(physicalPath, buffer, buffer.Capacity);
        }

        return length == 0 ? physicalPath : buffer.ToString();
    }

    public ulong GetFreeBytesAvailable(string path)
    {
        var root = _fileSystem.Path.GetPathRoot(_fileSystem.Path.GetFullPath(path));
        return (ulong)_fileSystem.DriveInfo.New(root).AvailableFreeSpace;
    }

    /// <summary>
    /// A file is locked when it cannot be opened for exclusive access; a missing file is not locked.
    /// </summary>
    public bool IsFileLocked(string filePath)
    {
        if (!_fileSystem.File.Exists(filePath))
        {
            return false;
        }

        try
        {
            using (_fileSystem.File.Open(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                return false;
            }
        }
        catch (IOException)
        {
            return true;
        }
        catch (UnauthorizedAccessException)
        {
            return true;
        }
    }

    /// <summary>
    /// Writes and deletes a probe file in the folder.
    /// </summary>
    public bool IsDirectoryWritable(string path)
    {
        var probe = _fileSystem.Path.Combine(path, "~" + Guid.NewGuid().ToString("N") + ".tmp");
        try
        {
            using (_fileSystem.File.Create(probe, 1, FileOptions.DeleteOnClose))
            {
            }

            return true;
        }
        catch (IOException)
        {
            return false;
        }
        catch (UnauthorizedAccessException)
        {
            return false;
        }
    }

    public bool DirectoryHide(string dirPath) => SetHidden(dirPath, true);

    public bool DirectoryUnhide(string dirPath) => SetHidden(dirPath, false);

    /// <summary>
    /// Every drive; a drive that is not ready has no volume label, and one whose label cannot be read
    /// carries the error text instead.
    /// </summary>
    public DriveInfoItem[] GetDrives()
    {
        return _fileSystem.DriveInfo.GetDrives()
            .Select(drive =>
            {
                var item = new DriveInfoItem { Name = drive.Name, IsReady = drive.IsReady };
                if (item.IsReady)
                {
                    try
                    {
                        item.VolumeLabel = drive.VolumeLabel;
                    }
                    catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                    {
                        item.Error = e.Message;
                    }
                }

                return item;
            })
            .ToArray();
    }

    private bool SetHidden(string dirPath, bool hidden)
    {
        if (!_fileSystem.Directory.Exists(dirPath))
        {
            return false;
        }

        var directory = _fileSystem.DirectoryInfo.New(dirPath);
        directory.Attributes = hidden
            ? directory.Attributes | FileAttributes.Hidden
            : directory.Attributes & ~FileAttributes.Hidden;
        return true;
    }

    private static bool IsHidden(FileAttributes attributes) =>
        (attributes & FileAttributes.Hidden) != 0;

    private static class NativeMethods
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern uint GetLongPathName(string shortPath, StringBuilder longPath, int bufferLength);
    }
}
