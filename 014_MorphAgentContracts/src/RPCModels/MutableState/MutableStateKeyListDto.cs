/*
 * One page of records, with HasMore in field 2. Items starts as an empty array, so an empty page
 * deserializes as empty rather than null.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.MutableState;

[ProtoContract]
public sealed class MutableStateKeyListDto
{
    [ProtoMember(1)]
    public MutableStateDto[] Items
    {
        get;
        set;
    } = new MutableStateDto[0];

    [ProtoMember(2)]
    public bool HasMore
    {
        get;
        set;
    }
}
