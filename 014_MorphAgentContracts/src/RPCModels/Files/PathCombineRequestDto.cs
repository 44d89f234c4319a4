/*
 * Request to combine two path strings, Path1 and Path2, sent as fields 1 and 2.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files;

[ProtoContract]
public sealed class PathCombineRequestDto
{
    [ProtoMember(1)]
    public string Path1
    {
        get;
        set;
    }

    [ProtoMember(2)]
    public string Path2
    {
        get;
        set;
    }
}
