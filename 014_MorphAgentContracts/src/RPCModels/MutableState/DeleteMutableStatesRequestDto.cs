/*
 * Request to delete the mutable states of one connector, given by Guid under a repository token.
 */
using System;

using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.MutableState;

[ProtoContract]
public sealed class DeleteMutableStatesRequestDto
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
