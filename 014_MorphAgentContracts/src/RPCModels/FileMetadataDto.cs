/*
 * Protobuf snapshot of a single file: existence, size, names, containing directory, read-only and
 * hidden flags, and UTC timestamps.
 */
using ProtoBuf;
namespace Morph.AgentContracts.RPCModels
{

    [ProtoContract]
    public class FileMetadataDto
    {
        [ProtoMember(1)]
        public bool FileExists { get; set; }

        /// <summary>
        /// Nullable, so a missing size stays distinct from a size of zero.
        /// </summary>
        [ProtoMember(2)]
        public long? FileSize { get; set; }

        [ProtoMember(3)]
        public string FileName { get; set; }

        [ProtoMember(4)]
        public string FullName { get; set; }

        [ProtoMember(5)]
        public bool IsReadOnly { get; set; }

        [ProtoMember(6)]
        public bool IsHidden { get; set; }

        /// <summary>
        /// Name of the containing directory, separate from FullName at field 4.
        /// </summary>
        [ProtoMember(7)]
        public string DirectoryName { get; set; }

        [ProtoMember(8)]
        public DateTime CreationTimeUtc { get; set; }

        [ProtoMember(9)]
        public DateTime LastWriteTimeUtc { get; set; }

        [ProtoMember(10)]
        public DateTime LastAccessTimeUtc { get; set; }
    }
}
