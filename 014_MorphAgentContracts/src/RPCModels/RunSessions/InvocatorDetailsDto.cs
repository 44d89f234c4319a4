/*
 * Protobuf record of who started a call: a user name, a user id and an initiator context
 * descriptor string.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.RunSessions;

[ProtoContract]
public class InvocatorDetailsDto
{
    [ProtoMember(1)]
    public string UserName { get; set; }
    
    [ProtoMember(2)]
    public string UserId { get; set; }
    
    [ProtoMember(3)]
    public string InitiatorContextDescriptor { get; set; }
}
