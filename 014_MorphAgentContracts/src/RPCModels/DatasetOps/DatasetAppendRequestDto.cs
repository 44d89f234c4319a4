/*
 * Describes appending one dataset file onto a target dataset file, with optional encryption
 * settings and an append mode given as an enum.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.DatasetOps;

[ProtoContract]
public class DatasetAppendRequestDto
{
    [ProtoMember(1)]
    public string? TargetDsetFilePath { get; set; }

    [ProtoMember(2)]
    public string? AppendixDsetFilePath { get; set; }

    [ProtoMember(3)]
    public DatasetEncryptionSettingDto? EncryptionSettings { get; set; }

    [ProtoMember(4)]
    public DatasetAppendModeDto AppendMode { get; set; }
}
