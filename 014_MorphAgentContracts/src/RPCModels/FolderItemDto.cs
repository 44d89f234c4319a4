/*
 * Protobuf entry for one subfolder in a directory listing: name, hidden flag, and last access and
 * write times.
 */
using ProtoBuf;
namespace Morph.AgentContracts.RPCModels
{
    [ProtoContract]
    public class FolderItemDto
    {
        [ProtoMember(1)]
        public string Name { get; set; }

        [ProtoMember(2)]
        public DateTime LastAccessTimeUtc { get; set; }

        [ProtoMember(3)]
        public DateTime LastWriteTimeUtc { get; set; }

        [ProtoMember(4)]
        public bool IsHidden { get; set; }
    }
}
