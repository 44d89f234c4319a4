using ProtoBuf;
using Morph.AgentContracts.Grpc.Streaming;

namespace Morph.AgentContracts.RPCModels
{
    /// <summary>
    /// One streamed piece of a partial result; each message carries a slice of bytes alongside the
    /// result's metadata.
    /// </summary>
    [ProtoContract]
    public class PartialResultChunk : IChunkedResponse<PartialResultMetadata>
    {
        /// <summary>
        /// A chunk of data
        /// </summary>
        [ProtoMember(1)]
        public byte[] Data { get; set; } = default!;

        /// <summary>
        /// The metadata for the response
        /// </summary>
        [ProtoMember(2)]
        public PartialResultMetadata Metadata { get; set; } = default!;
    }
}
