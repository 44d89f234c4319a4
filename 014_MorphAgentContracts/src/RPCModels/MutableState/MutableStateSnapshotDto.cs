/*
 * All mutable state records of one connector, identified by Guid; Values starts empty, so a
 * connector with none deserializes as an empty array.
 */
using System;

using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.MutableState;

[ProtoContract]
public sealed class MutableStateSnapshotDto
{
    [ProtoMember(1)]
    public Guid ConnectorId
    {
        get;
        set;
    }

    [ProtoMember(2)]
    public MutableStateDto[] Values
    {
        get;
        set;
    } = Array.Empty<MutableStateDto>();
}
