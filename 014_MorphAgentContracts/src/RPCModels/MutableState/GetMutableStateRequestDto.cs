/*
 * Request to read one mutable state record, given a repository token and the record's key.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.MutableState;

[ProtoContract]
public sealed class GetMutableStateRequestDto
{
    [ProtoMember(1)]
    public RepositoryTokenDto RepositoryToken
    {
        get;
        set;
    }

    [ProtoMember(2)]
    public MutableStateKeyDto Key
    {
        get;
        set;
    }
}
