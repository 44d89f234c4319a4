/*
 * Reply listing FileMetadataDto entries; the array starts empty, so a reply with no entries
 * deserializes as empty rather than null.
 */
using System;

using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files
{
    [ProtoContract]
    public sealed class DirectoryGetFilesInfoResponseDto
    {
        [ProtoMember(1)]
        public FileMetadataDto[] FilesInfo
        {
            get;
            set;
        } = Array.Empty<FileMetadataDto>();
    }
}
