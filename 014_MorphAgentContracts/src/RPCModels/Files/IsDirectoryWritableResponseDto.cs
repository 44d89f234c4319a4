/*
 * Writability answer; IsWritable reads as false when field 1 is absent.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files;

[ProtoContract]
public sealed class IsDirectoryWritableResponseDto
{
    [ProtoMember(1)]
    public bool IsWritable
    {
        get;
        set;
    }
}
