/*
 * Protobuf metadata describing a streamed chart dataset file and its length.
 */
using ProtoBuf;
using Morph.AgentContracts.Grpc.Streaming;

namespace Morph.AgentContracts.RPCModels
{
    [ProtoContract]
    public class ChartDatasetMetadata : IHasTotalSize
    {
        [ProtoMember(1)]
        public string FileName { get; set; } = default!;

        [ProtoMember(2)]
        public string ContentType { get; set; } = default!;

        [ProtoMember(3)]
        public long ContentLength { get; set; }

        [ProtoMember(4)]
        public DateTime? LastModified { get; set; }

        /// <summary>
        /// Unserialized view of ContentLength; assigning null stores 0, so it reads back as 0
        /// rather than null.
        /// </summary>
        public long? TotalSize { get => ContentLength; set => ContentLength = value ?? 0; }
    }
}
