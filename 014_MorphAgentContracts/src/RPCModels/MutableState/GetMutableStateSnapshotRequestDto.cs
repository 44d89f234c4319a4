/*
 * Request for a snapshot of one connector's mutable states, given a repository token and the
 * connector's Guid.
 */
using System;

using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.MutableState;

[ProtoContract]
public sealed class GetMutableStateSnapshotRequestDto
{
    [ProtoMember(1)]
    public RepositoryTokenDto RepositoryToken
    {
        get;
        set;
    }

    [ProtoMember(2)]
    public Guid ConnectorId
    {
        get;
        set;
    }
}
