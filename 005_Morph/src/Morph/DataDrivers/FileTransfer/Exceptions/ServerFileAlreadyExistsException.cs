/*
 * Signals that a file name already exists in a destination server folder; the message is built
 * from both values before the base constructor runs.
 */
using System;

namespace Morph.DataDrivers.FileTransfer.Exceptions;

public class ServerFileAlreadyExistsException : FileTransferException
{
    public ServerFileAlreadyExistsException(string fileName, string destinationServerFolderPath)
        : base(CreateMessage(fileName, destinationServerFolderPath))
    {
    }
    
    public ServerFileAlreadyExistsException(string fileName, string destinationServerFolderPath, Exception innerException)
        : base(CreateMessage(fileName, destinationServerFolderPath), innerException)
    {
    }
    
    /// <summary>
    /// Null arguments throw. An empty folder path is worded as the root folder: for example,
    /// "a.txt" with "" gives "File 'a.txt' already exists in the root folder."
    /// </summary>
    private static string CreateMessage(string fileName,string destinationServerFolderPath) 
    {
        if (fileName == null) throw new ArgumentNullException(nameof(fileName));
        if (destinationServerFolderPath == null) throw new ArgumentNullException(nameof(destinationServerFolderPath));
        
        if (destinationServerFolderPath == string.Empty)
        {
            return "File '" + fileName + "' already exists in the root folder.";
        }
        return $"File '{fileName}' already exists in folder '{destinationServerFolderPath}'.";
    }
}
