/*
 * Carries a non-file error as a message and code; FaultMapper uses "OperationCancelled" for
 * cancellation and "Generic" otherwise.
 */
using ProtoBuf;

namespace Morph.AgentContracts.Faults;

[ProtoContract]
public class GenericFault : FaultBase
{
    [ProtoMember(2)]
    public string OperationFaultCode { get; set; } = "Generic";

    public GenericFault() { }

    public GenericFault(string message, string operationFaultCode)
    {
        Message = message;
        OperationFaultCode = operationFaultCode;
    }
}
