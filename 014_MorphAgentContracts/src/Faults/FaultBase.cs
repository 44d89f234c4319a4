/*
 * Protobuf-net base contract for faults, whose subtypes are serialized under include tags 10 and
 * 11.
 */
using ProtoBuf;

namespace Morph.AgentContracts.Faults;

[ProtoContract]
[ProtoInclude(10, typeof(GenericFault))]
[ProtoInclude(11, typeof(FileOperationFault))]
public abstract class FaultBase
{
    [ProtoMember(1)]
    public string Message { get; set; } = "";
}
