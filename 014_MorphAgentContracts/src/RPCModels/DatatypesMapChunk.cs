using ProtoBuf;
using Morph.AgentContracts.Grpc.Streaming;

namespace Morph.AgentContracts.RPCModels
{
    /// <summary>
    /// One streamed piece of a datatypes map upload; each message carries a slice of bytes
    /// alongside the map's metadata.
    /// </summary>
    [ProtoContract]
    public class DatatypesMapChunk : IChunkedResponse<DatatypesMapMetadata>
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
        public DatatypesMapMetadata Metadata { get; set; } = default!;
    }
}
