/*
 * Transfer error for a conflicting server folder, carrying the folder path in ServerFolderPath
 * next to a caller-supplied message.
 */
namespace Morph.DataDrivers.FileTransfer.Exceptions;

public class ServerFolderConflictException : FileTransferException
{
    private readonly string serverFolderPath;

    public ServerFolderConflictException(string serverFolderPath, string message) : base(message)
    {
        this.serverFolderPath = serverFolderPath;
    }
    
    public string ServerFolderPath => serverFolderPath;
}
