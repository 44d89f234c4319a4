/*
 * Describes a conflict a file task ran into: its kind and a readable message.
 */
namespace Morph.DataDrivers.FileManager.Conflicts;

public interface IFileTaskConflict
{
    FileTaskConflictType ConflictType { get; }

    string Message { get; }
}
