/*
 * An IOException subtype that signals a directory already exists and carries only a message.
 */
using System.IO;

namespace Morph.AgentContracts.Faults;

public class DirectoryAlreadyExistsException : IOException
{
    public DirectoryAlreadyExistsException(string message) : base(message)
    {
    }
}
