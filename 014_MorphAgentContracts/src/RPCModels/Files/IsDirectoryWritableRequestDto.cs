/*
 * Asks whether the directory in field 1 is writable.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files;

[ProtoContract]
public sealed class IsDirectoryWritableRequestDto
{
    [ProtoMember(1)]
    public string Dir
    {
        get;
        set;
    }
}
