/*
 * Reply giving, as a long, how many records a delete removed.
 */
namespace Morph.AgentContracts.RPCModels.MutableState;

using ProtoBuf;

[ProtoContract]
public sealed class DeleteMutableStateResponseDto
{
    [ProtoMember(1)]
    public long DeletedCount
    {
        get;
        set;
    }
}
