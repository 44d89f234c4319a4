/*
 * Start-up data for an agent: a product id and a folder for other logs, with an explicit
 * parameterless constructor the serializer can call.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Configuration;

[ProtoContract]
public class AgentInitializationDto
{
    public AgentInitializationDto() { }

    [ProtoMember(1)]
    public string? ProductId { get; set; }

    [ProtoMember(2)]
    public string? OtherLogsFolder { get; set; }
}
