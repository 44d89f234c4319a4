/*
 * Lists the files uploaded for one parameter, named by ParameterName. It holds a description for
 * each file, and the array starts empty.
 */
using ProtoBuf;
using System;

namespace Morph.AgentContracts.RPCModels.RunSessions;

[ProtoContract]
public class UploadFilesDescriptorDto
{
    [ProtoMember(1)] public string ParameterName { get; set; } = null!;

    [ProtoMember(2)] public UploadedFileInfoDto[] FileInfos { get; set; } = Array.Empty<UploadedFileInfoDto>();
}
