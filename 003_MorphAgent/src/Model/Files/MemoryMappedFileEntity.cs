using System.IO.MemoryMappedFiles;
using System.Security.AccessControl;

namespace Morph.Agent.Model.Files;

/// <summary>
/// Memory mapped file entry agent-side data structure.
/// View of this structure is sent over the wire to the service / agent as MMFFileHandle.
/// </summary>
class MemoryMappedFileEntity
{
    public string FilePath { get; }

    public MemoryMappedFile MemoryMappedFile { get; }

    public DateTime CreatedAtUtc { get; }

    public DateTime ExpiresAtUtc { get; }

    public MemoryMappedFileEntity(
        MemoryMappedFile memoryMappedFile,
        string filePath,
        DateTime createdAtUtc,
        DateTime expiresAtUtc)
    {
        this.MemoryMappedFile = memoryMappedFile ?? throw new ArgumentNullException(nameof(memoryMappedFile));
        this.FilePath = filePath;
        this.CreatedAtUtc = createdAtUtc;
        this.ExpiresAtUtc = expiresAtUtc;
    }
}

/// <summary>
/// Memory mapped file handle
/// </summary>
public class MMFFileHandle
{
    /// <summary>
    /// Unique identified of the created shared MMF / handle.
    /// </summary>
    public string HandleId { get; set; }

    /// <summary>
    /// Size of the file at the moment it has been loaded into the MMF.
    /// </summary>
    public long FileSize { get; set; }
}
