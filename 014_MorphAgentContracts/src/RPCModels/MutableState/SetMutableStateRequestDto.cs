/*
 * Write request pairing a repository token with the SetMutableStateDto to store.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.MutableState;

[ProtoContract]
public sealed class SetMutableStateRequestDto
{
    [ProtoMember(1)]
    public RepositoryTokenDto RepositoryToken
    {
        get;
        set;
    }

    [ProtoMember(2)]
    public SetMutableStateDto State
    {
        get;
        set;
    }
}
