/*
 * Protobuf snapshot of a directory: whether it exists, its short and full names, read-only and
 * hidden flags, and its creation, last-write and last-access times, named as UTC.
 */
using ProtoBuf;
namespace Morph.AgentContracts.RPCModels
{
    [ProtoContract]
    public class DirectoryMetadataDto
    {
        [ProtoMember(1)]
        public bool Exists { get; set; }

        [ProtoMember(2)]
        public string Name { get; set; }

        [ProtoMember(3)]
        public string FullName { get; set; }

        [ProtoMember(4)]
        public bool IsReadOnly { get; set; }

        [ProtoMember(5)]
        public bool IsHidden { get; set; }

        [ProtoMember(6)]
        public DateTime CreationTimeUtc { get; set; }

        [ProtoMember(7)]
        public DateTime LastWriteTimeUtc { get; set; }

        [ProtoMember(8)]
        public DateTime LastAccessTimeUtc { get; set; }
    }
}
