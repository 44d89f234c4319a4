using ProtoBuf;
using Morph.AgentContracts.Grpc.Streaming;

namespace Morph.AgentContracts.RPCModels
{
    /// <summary>
    /// A catalog result dataset download chunk (raw bytes of the `.dset` file).
    /// </summary>
    [ProtoContract]
    public class CatalogResultDatasetDownloadChunk : IChunkedResponse<CatalogResultDatasetDownloadMetadataDto>
    {
        /// <summary>
        /// Raw bytes of the `.dset` dataset file.
        /// </summary>
        [ProtoMember(1)]
        public byte[] Data { get; set; } = default!;

        /// <summary>
        /// The download metadata for the response.
        /// </summary>
        [ProtoMember(2)]
        public CatalogResultDatasetDownloadMetadataDto Metadata { get; set; } = default!;
    }
}
