using ProtoBuf;
using Morph.AgentContracts.Grpc.Streaming;

namespace Morph.AgentContracts.RPCModels
{
    /// <summary>
    /// One streamed piece of a licence upload; each message carries a slice of bytes alongside the
    /// upload's metadata.
    /// </summary>
    [ProtoContract]
    public class LicenseUploadChunk : IChunkedResponse<LicenseUploadMetadata>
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
        public LicenseUploadMetadata Metadata { get; set; } = default!;
    }
}
