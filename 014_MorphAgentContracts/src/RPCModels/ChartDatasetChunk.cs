using ProtoBuf;
using Morph.AgentContracts.Grpc.Streaming;

namespace Morph.AgentContracts.RPCModels
{
    /// <summary>
    /// One streamed piece of a chart dataset file; each message carries a slice of bytes alongside
    /// the file's metadata.
    /// </summary>
    [ProtoContract]
    public class ChartDatasetChunk : IChunkedResponse<ChartDatasetMetadata>
    {
        /// <summary>
        /// A chunk of the datset binary file
        /// </summary>
        [ProtoMember(1)]
        public byte[] Data { get; set; } = default!;

        /// <summary>
        /// A common metadata for the dataset file
        /// </summary>
        [ProtoMember(2)]
        public ChartDatasetMetadata Metadata { get; set; } = default!;
    }
}
