using ProtoBuf;
using Morph.AgentContracts.Grpc.Streaming;

namespace Morph.AgentContracts.RPCModels
{
    /// <summary>
    /// One streamed piece of a synthetic benchmark payload sent back in reply to a
    /// BenchmarkDataRequestDto.
    /// </summary>
    [ProtoContract]
    public class BenchmarkDataChunk : IChunkedResponse<BenchmarkDataMetadata>
    {
        /// <summary>
        /// A chunk of the benchmark payload.
        /// </summary>
        [ProtoMember(1)]
        public byte[] Data { get; set; } = default!;

        /// <summary>
        /// The metadata for the response.
        /// </summary>
        [ProtoMember(2)]
        public BenchmarkDataMetadata Metadata { get; set; } = default!;
    }
}
