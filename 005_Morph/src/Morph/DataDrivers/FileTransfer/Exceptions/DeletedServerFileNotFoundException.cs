/*
 * Reports a server file as missing, with a fixed message saying it may have been deleted after the
 * analytic finished and advising to disable the "Delete temporary files" option. The message is
 * built before the base constructor runs, so a null path throws ArgumentNullException instead.
 */
using System;

namespace Morph.DataDrivers.FileTransfer.Exceptions;

public class DeletedServerFileNotFoundException : ServerFileNotFoundException
{
    public DeletedServerFileNotFoundException(string serverFilePath)
        : base(serverFilePath, CreateMessageText(serverFilePath))
    {
    }

    public DeletedServerFileNotFoundException(string serverFilePath, Exception innerException)
        : base(serverFilePath, CreateMessageText(serverFilePath), innerException)
    {
    }

    private static string CreateMessageText(string serverFilePath)
    {
        if(serverFilePath == null) throw new ArgumentNullException(nameof(serverFilePath));
        return $"File '{serverFilePath}' was not found on the server. It may have been deleted after analytic completion. To resolve this issue disable option \"Delete temporary files\".";
    }
}
