using System;
using System.Collections.Generic;
using System.IO;

namespace Morph.Server.BusinessLogic.Services.ComputingAgentsProviders.Model;

/// <summary>
/// A file as a computing agent sees it on its machine. Length is null when the agent does not
/// return it.
/// </summary>
public abstract class AgentFileInfoBase
{
    public abstract bool Exists { get; }

    public abstract string Name { get; }

    public abstract string FullName { get; }

    public abstract long? Length { get; }

    public abstract DateTime LastWriteTimeUtc { get; }

    public abstract bool IsHidden { get; }

    /// <summary>The content of the file, read from the agent's machine.</summary>
    public abstract Stream OpenRead();
}

/// <summary>
/// A folder as a computing agent sees it on its machine. For a folder that does not exist the
/// flags and times keep their defaults.
/// </summary>
public abstract class AgentDirectoryInfoBase
{
    public bool Exists { get; set; }

    public string Name { get; set; }

    public string FullName { get; set; }

    public bool IsReadOnly { get; set; }

    public bool IsHidden { get; set; }

    public DateTime CreationTimeUtc { get; set; }

    public DateTime LastAccessTimeUtc { get; set; }

    public DateTime LastWriteTimeUtc { get; set; }
}

/// <summary>
/// A folder's metadata as a remote agent returned it.
/// </summary>
public sealed class RemoteDirectoryInfo : AgentDirectoryInfoBase
{
}

/// <summary>
/// The free space of the drive that holds a path, in bytes, as the agent's account may use it.
/// </summary>
public sealed class DriveMetadata
{
    public ulong FreeBytesAvailable { get; set; }
}

/// <summary>
/// The result of creating a folder.
/// </summary>
public sealed class DirectoryMetadata
{
    public bool DirectoryExists { get; set; }
}

/// <summary>
/// The files and subfolders of a folder, and whether the folder itself is hidden.
/// </summary>
public sealed class DirectoryBrowseResult
{
    public bool IsCurrentFolderHidden { get; set; }

    public List<FileItem> Files { get; set; } = new();

    public List<FolderItem> Folders { get; set; } = new();
}

/// <summary>
/// A file listed in a folder.
/// </summary>
public sealed class FileItem
{
    public FileItem(string name, string extension, DateTime lastAccessTimeUtc, DateTime lastWriteTimeUtc, long length, bool isHidden)
    {
        Name = name;
        Extension = extension;
        LastAccessTimeUtc = lastAccessTimeUtc;
        LastWriteTimeUtc = lastWriteTimeUtc;
        Length = length;
        IsHidden = isHidden;
    }

    public string Name { get; }

    public string Extension { get; }

    public DateTime LastAccessTimeUtc { get; }

    public DateTime LastWriteTimeUtc { get; }

    public long Length { get; }

    public bool IsHidden { get; }
}

/// <summary>
/// A subfolder listed in a folder.
/// </summary>
public sealed class FolderItem
{
    public FolderItem(string name, DateTime lastAccessTimeUtc, DateTime lastWriteTimeUtc, bool isHidden)
    {
        Name = name;
        LastAccessTimeUtc = lastAccessTimeUtc;
        LastWriteTimeUtc = lastWriteTimeUtc;
        IsHidden = isHidden;
    }

    public string Name { get; }

    public DateTime LastAccessTimeUtc { get; }

    public DateTime LastWriteTimeUtc { get; }

    public bool IsHidden { get; }
}
