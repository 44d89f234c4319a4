/*
 * Protobuf link binding an input data stream, named by token, to a parameter, together with an
 * encoding string.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.RunSessions;

[ProtoContract]
public class InputDataStreamLinkDto
{
    [ProtoMember(1)]
    public string InputDataStreamToken { get; set; }
    
    [ProtoMember(2)]
    public string Encoding { get; set; }
    
    [ProtoMember(3)]
    public string BindToParameter { get; set; }
}
