/*
 * Protobuf reply returning an Etag Guid for stored data.
 */
using System;
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Triggers;

[ProtoContract]
public sealed class DataStoreRememberResponseDto
{
    [ProtoMember(1)]
    public Guid Etag { get; set; }
}
