/*
 * Protobuf entry for one file in a directory listing: name, extension, length, hidden flag, and
 * last write and access times.
 */
using ProtoBuf;
namespace Morph.AgentContracts.RPCModels
{

    [ProtoContract]
    public class FileItemDto
    {
        [ProtoMember(1)]
        public string Name { get; set; }
        [ProtoMember(2)]
        public string Extension { get; set; }
        [ProtoMember(3)]
        public DateTime LastWriteTimeUtc { get; set; }
        [ProtoMember(4)]
        public long Length { get; set; }
        [ProtoMember(5)]
        public bool IsHidden { get; set; }
        [ProtoMember(6)]
        public DateTime LastAccessTimeUtc { get; set; }
    }
}
