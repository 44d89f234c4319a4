/*
 * Protobuf wrapper holding a single run session state value.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.RunSessions;

[ProtoContract]
public class RunSessionInfoDto
{
    [ProtoMember(1)]
    public RunSessionStateModelDto RunSessionState { get; set; }
}
