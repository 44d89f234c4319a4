/*
 * Defines protobuf-serializable fault payloads for file operations and for generic failures. Each
 * payload pairs a message with a string code taken from its matching constants class.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels;


[ProtoContract]
public class FileOperationFault
{
    /// <summary>
    /// Parameterless constructor lets protobuf-net create the object before it fills members by
    /// field number.
    /// </summary>
    public FileOperationFault() { }
    public FileOperationFault(string message, string fileOperationFaultCode)
    {
        Message = message;
        FileOperationFaultCode = fileOperationFaultCode;
    }

    /// <summary>
    /// Field numbers 1 and 2 are the wire format, so renumbering breaks reading of
    /// already-serialized faults.
    /// </summary>
    [ProtoMember(1)]
    public string Message { get; set; }
    [ProtoMember(2)]
    public string FileOperationFaultCode { get; set; }
}

public static class FileOperationFaultCode
{
    public const string UnauthorizedAccess = "UnauthorizedAccessException";
    public const string DirectoryNotFound = "DirectoryNotFoundException";
    public const string DirectoryAlreadyExists = "DirectoryAlreadyExists";
    public const string FileAlreadyExists = "FileExistsException";
    public const string FileNotFound = "FileNotFoundException";
    public const string FileEmpty = "FileEmptyException";
    public const string IOException = "IOException";
}

public static class GenericFaultCodes
{
    /// <summary>
    /// The Generic_ prefix keeps these codes distinct from the file fault code strings.
    /// </summary>
    public const string Generic = "Generic_Generic";
    public const string OperationCancelled = "Generic_OperationCancelled";
}

[ProtoContract]
public class GenericFault
{
    public GenericFault() { }
    public GenericFault(string message, string operationFaultCode)
    {
        Message = message;
        OperationFaultCode = operationFaultCode;
    }

    [ProtoMember(1)]
    public string Message { get; set; }
    [ProtoMember(2)]
    public string OperationFaultCode { get; set; }
}
