/*
 * Turns exceptions into serializable faults and back, so an error can cross a process boundary and
 * be rethrown as a matching exception type. ToFault chooses a FileOperationFault or GenericFault
 * and sets its string code from the exception type. ToException reads that code and rebuilds the
 * exception through ToFileException or ToGenericException. Both are virtual, so a subclass can add
 * mappings and fall back to these.
 */
using System.IO;

namespace Morph.AgentContracts.Faults;

public class FaultMapper : IFaultMapper
{
    public static FaultMapper Instance { get; } = new FaultMapper();

    /// <summary>
    /// Arm order matters: FileNotFoundException, DirectoryNotFoundException, PathTooLongException
    /// and FileExistsException derive from IOException, so they must come before the bare
    /// IOException arm or they would all get the "IOException" code.
    /// </summary>
    public virtual FaultBase ToFault(Exception ex) =>
        ex switch
        {
            FileNotFoundException => new FileOperationFault(ex.Message, nameof(FileNotFoundException)),
            DirectoryNotFoundException => new FileOperationFault(ex.Message, nameof(DirectoryNotFoundException)),
            DirectoryAlreadyExistsException => new FileOperationFault(ex.Message, "DirectoryAlreadyExists"),
            FileExistsException => new FileOperationFault(ex.Message, nameof(FileExistsException)),
            UnauthorizedAccessException => new FileOperationFault(ex.Message, nameof(UnauthorizedAccessException)),
            PathTooLongException => new FileOperationFault(ex.Message, nameof(PathTooLongException)),
            IOException ioEx when ioEx.HResult == unchecked((int)0x80070070) =>
                new FileOperationFault(ex.Message, "DiskFull"),
            IOException => new FileOperationFault(ex.Message, nameof(IOException)),
            OperationCanceledException => new GenericFault(ex.Message ?? "Operation cancelled", "OperationCancelled"),
            _ => new GenericFault(ex.Message ?? "Unknown error", "Generic"),
        };

    /// <summary>
    /// Any fault subtype other than these two becomes a plain Exception that keeps only the
    /// message.
    /// </summary>
    public virtual Exception ToException(FaultBase fault) =>
        fault switch
        {
            FileOperationFault fileFault => ToFileException(fileFault),
            GenericFault genericFault => ToGenericException(genericFault),
            _ => new Exception(fault.Message),
        };

    /// <summary>
    /// Unlisted codes, including the default "IOException", fall back to a plain IOException.
    /// </summary>
    protected static Exception ToFileException(FileOperationFault fault) =>
        fault.FileOperationFaultCode switch
        {
            nameof(FileNotFoundException) => new FileNotFoundException(fault.Message),
            nameof(DirectoryNotFoundException) => new DirectoryNotFoundException(fault.Message),
            nameof(UnauthorizedAccessException) => new UnauthorizedAccessException(fault.Message),
            "DirectoryAlreadyExists" => new DirectoryAlreadyExistsException(fault.Message),
            nameof(FileExistsException) => new FileExistsException(fault.Message),
            nameof(PathTooLongException) => new PathTooLongException(fault.Message),
            "DiskFull" => CreateDiskFullException(fault.Message),
            _ => new IOException(fault.Message),
        };

    /// <summary>
    /// Restoring the HResult that ToFault tests makes a "DiskFull" fault rebuild into an
    /// IOException that ToFault would classify as "DiskFull" again.
    /// </summary>
    private static IOException CreateDiskFullException(string message) =>
        new IOException(message) { HResult = unchecked((int)0x80070070) };

    /// <summary>
    /// Only "OperationCancelled" gets its own type; "Generic" and any other code give a plain
    /// Exception.
    /// </summary>
    protected static Exception ToGenericException(GenericFault fault) =>
        fault.OperationFaultCode switch
        {
            "OperationCancelled" => new OperationCanceledException(fault.Message),
            _ => new Exception(fault.Message),
        };
}
