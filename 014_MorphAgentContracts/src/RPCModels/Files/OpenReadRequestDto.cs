/*
 * Request to open the file at the path in field 1 for reading.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files;

[ProtoContract]
public sealed class OpenReadRequestDto
{
    [ProtoMember(1)]
    public string FilePath
    {
        get;
        set;
    }
}
