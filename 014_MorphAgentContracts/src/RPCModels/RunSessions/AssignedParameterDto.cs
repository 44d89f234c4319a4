/*
 * Protobuf-net contract pairing a parameter name with its assigned value, both as strings.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.RunSessions;

[ProtoContract]
public class AssignedParameterDto
{
    [ProtoMember(1)]
    public string Name { get; set; }
    
    [ProtoMember(2)]
    public string Value { get; set; }
}
