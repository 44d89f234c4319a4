/*
 * An encryption password plus the names of the columns it applies to; ColumnNames starts empty
 * rather than null.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.DatasetOps;

[ProtoContract]
public class DatasetEncryptionSettingDto
{
    [ProtoMember(1)]
    public string? EncryptionPassword { get; set; }

    [ProtoMember(2)]
    public string[] ColumnNames { get; set; } = [];
}
