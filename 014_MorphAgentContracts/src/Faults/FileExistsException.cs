using System.IO;

namespace Morph.AgentContracts.Faults;

/// <summary>
/// Exception thrown when attempting to create a file that already exists.
/// </summary>
public class FileExistsException : IOException
{
    /// <summary>
    /// Only a message is carried; no inner exception survives the wire.
    /// </summary>
    public FileExistsException(string message)
        : base(message) { }
}
