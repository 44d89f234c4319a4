/*
 * Request to delete one mutable state record, with a repository token, a SoftDelete flag, and the
 * MutableStateKeyDto naming the record.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.MutableState;

[ProtoContract]
public sealed class DeleteMutableStateRequestDto
{
    [ProtoMember(1)]
    public RepositoryTokenDto RepositoryToken
    {
        get;
        set;
    }

    [ProtoMember(2)]
    public bool SoftDelete
    {
        get;
        set;
    }

    [ProtoMember(3)]
    public MutableStateKeyDto Key
    {
        get;
        set;
    }
}
