/*
 * Request to compare a base folder with another folder, both given as path strings in fields 1 and
 * 2.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files;

[ProtoContract]
public sealed class CompareFoldersRequestDto
{
    [ProtoMember(1)]
    public string BaseFolderPath
    {
        get;
        set;
    }

    [ProtoMember(2)]
    public string OtherFolderPath
    {
        get;
        set;
    }
}
