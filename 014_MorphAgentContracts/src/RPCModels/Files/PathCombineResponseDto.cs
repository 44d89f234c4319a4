/*
 * Reply holding the combined path string in field 1.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files;

[ProtoContract]
public sealed class PathCombineResponseDto
{
    [ProtoMember(1)]
    public string CombinedPath
    {
        get;
        set;
    }
}
