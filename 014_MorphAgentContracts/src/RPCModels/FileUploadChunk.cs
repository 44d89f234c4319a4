using ProtoBuf;
using Morph.AgentContracts.Grpc.Streaming;

namespace Morph.AgentContracts.RPCModels
{
    /// <summary>
    /// One streamed piece of a file upload; each message carries a slice of bytes alongside the
    /// upload's metadata.
    /// </summary>
    [ProtoContract]
    public class FileUploadChunk : IChunkedResponse<FileUploadMetadata>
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
        public FileUploadMetadata Metadata { get; set; } = default!;
    }
}
