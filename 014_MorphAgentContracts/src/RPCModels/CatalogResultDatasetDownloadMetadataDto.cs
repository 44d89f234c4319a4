using ProtoBuf;
using Morph.AgentContracts.Grpc.Streaming;

namespace Morph.AgentContracts.RPCModels
{
    /// <summary>
    /// Download metadata for a catalog result's dataset file (`.dset`).
    /// </summary>
    [ProtoContract]
    public class CatalogResultDatasetDownloadMetadataDto : IHasTotalSize
    {
        /// <summary>
        /// Indicates whether the catalog result dataset was not found.
        /// </summary>
        [ProtoMember(1)]
        public bool IsNotFound { get; set; }

        /// <summary>
        /// The default name of the file.
        /// </summary>
        [ProtoMember(2)]
        public string? DefaultFileName { get; set; }

        /// <summary>
        /// The estimated size (in bytes) of the dataset file.
        /// </summary>
        [ProtoMember(3)]
        public long? EstimatedSize { get; set; }

        /// <summary>
        /// Error message for download failures.
        /// </summary>
        [ProtoMember(4)]
        public string? ErrorMessage { get; set; }

        /// <inheritdoc/>
        public long? TotalSize { get => EstimatedSize; set => EstimatedSize = value; }
    }
}
