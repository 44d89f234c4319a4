/*
 * Carries a file-system error as a message plus a string code that FaultMapper sets from the
 * exception type and reads back.
 */
using System.IO;
using ProtoBuf;

namespace Morph.AgentContracts.Faults;

[ProtoContract]
public class FileOperationFault : FaultBase
{
    [ProtoMember(2)]
    public string FileOperationFaultCode { get; set; } = nameof(IOException);

    public FileOperationFault() { }

    public FileOperationFault(string message, string fileOperationFaultCode)
    {
        Message = message;
        FileOperationFaultCode = fileOperationFaultCode;
    }
}
