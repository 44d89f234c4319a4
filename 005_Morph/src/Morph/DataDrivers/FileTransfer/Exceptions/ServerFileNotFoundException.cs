/*
 * Transfer error for a missing server file that keeps the requested path in ServerFilePath next to
 * the caller's message; the deleted-file exception derives from it.
 */
using System;

namespace Morph.DataDrivers.FileTransfer.Exceptions;

public class ServerFileNotFoundException : FileTransferException
{
    private readonly string serverFilePath;
    
    public ServerFileNotFoundException(string serverFilePath, string message) : base(message)
    {
        this.serverFilePath = serverFilePath;
    }
    
    public ServerFileNotFoundException(string serverFilePath, string message, Exception innerException) : base(message, innerException)
    {
        this.serverFilePath = serverFilePath;
    }

    public string ServerFilePath => serverFilePath;
}
