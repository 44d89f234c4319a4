/*
 * Describes one uploaded file: its length, whether it exists, its extension and its full name. The
 * two strings start empty rather than null.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.RunSessions;

[ProtoContract]
public class UploadedFileInfoDto
{
    [ProtoMember(1)] public long Length { get; set; }

    [ProtoMember(2)] public bool Exists { get; set; }

    [ProtoMember(3)] public string Extension { get; set; } = string.Empty;

    [ProtoMember(4)] public string FullName { get; set; } = string.Empty;
}
