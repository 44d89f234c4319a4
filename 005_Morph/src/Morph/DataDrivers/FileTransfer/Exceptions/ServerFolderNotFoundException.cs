/*
 * Transfer error for a missing server folder that keeps the folder path in ServerFolderPath; both
 * constructors take a caller message, and one also takes an inner exception.
 */
using System;

namespace Morph.DataDrivers.FileTransfer.Exceptions;

public class ServerFolderNotFoundException : FileTransferException
{
    private readonly string serverFolderPath;
    
    public ServerFolderNotFoundException(string serverFolderPath, string message) : base(message)
    {
        this.serverFolderPath = serverFolderPath;
    }
    
    public ServerFolderNotFoundException(string serverFolderPath, string message, Exception innerException) : base(message, innerException)
    {
        this.serverFolderPath = serverFolderPath;
    }

    public string ServerFolderPath => serverFolderPath;
}
