/*
 * Asks to audit access to the directory at a full path; CheckWrite in field 2 also asks for a
 * write check.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files;

[ProtoContract]
public sealed class AuditDirectoryAccessRequestDto
{
    [ProtoMember(1)]
    public string FullPath
    {
        get;
        set;
    }

    [ProtoMember(2)]
    public bool CheckWrite
    {
        get;
        set;
    }
}
