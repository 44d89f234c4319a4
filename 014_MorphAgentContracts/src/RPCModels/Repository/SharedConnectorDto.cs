/*
 * Wraps a serialized connector with an id, the user name stored with it, and the time it was last
 * updated.
 */
using ProtoBuf;
using System;

namespace Morph.AgentContracts.RPCModels.Repository;

[ProtoContract]
public sealed class SharedConnectorDto
{
    [ProtoMember(1)]
    public Guid Id { get; set; }

    [ProtoMember(2)]
    public SerializedConnectorDataDto ConnectorData { get; set; } = null!;

    [ProtoMember(3)]
    public string UserName { get; set; } = null!;

    [ProtoMember(4)]
    public DateTime LastUpdated { get; set; }
}
