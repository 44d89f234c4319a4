using ProtoBuf;
using Morph.AgentContracts.Grpc.Streaming;

namespace Morph.AgentContracts.RPCModels
{
    /// <summary>
    /// An input dataset download chunk containing raw bytes of a dataset file streamed over gRPC.
    /// </summary>
    [ProtoContract]
    public class InputDatasetDownloadChunk : IChunkedResponse<InputDatasetDownloadMetadataDto>
    {
        /// <summary>
        /// A chunk of dataset file binary data.
        /// </summary>
        [ProtoMember(1)]
        public byte[] Data { get; set; } = default!;

        /// <summary>
        /// The download metadata for the response.
        /// </summary>
        [ProtoMember(2)]
        public InputDatasetDownloadMetadataDto Metadata { get; set; } = default!;
    }
}
