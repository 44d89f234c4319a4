/*
 * Common base exception for file transfer errors, offering message and inner-exception
 * constructors.
 */
using System;

namespace Morph.DataDrivers.FileTransfer.Exceptions;

public class FileTransferException : Exception
{
    public FileTransferException(string message) : base(message)
    {
    }

    public FileTransferException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
