/*
 * Gathers upload descriptors for a run session, one slot per parameter descriptor.
 */
using ProtoBuf;
using System;

namespace Morph.AgentContracts.RPCModels.RunSessions;

[ProtoContract]
public class UploadRunSessionContextDto
{
    [ProtoMember(1)] public UploadFilesDescriptorDto[] Slots { get; set; } = Array.Empty<UploadFilesDescriptorDto>();
}
