using ProtoBuf;
using Morph.AgentContracts.Grpc.Streaming;

namespace Morph.AgentContracts.RPCModels
{
    /// <summary>
    /// Download metadata for an input dataset file.
    /// </summary>
    [ProtoContract]
    public class InputDatasetDownloadMetadataDto : IHasTotalSize
    {
        /// <summary>
        /// Indicates whether the input dataset was not found.
        /// </summary>
        [ProtoMember(1)]
        public bool IsNotFound { get; set; }

        /// <summary>
        /// The estimated size (in bytes) of the dataset file.
        /// </summary>
        [ProtoMember(2)]
        public long? EstimatedSize { get; set; }

        /// <summary>
        /// Error message for download failures.
        /// </summary>
        [ProtoMember(3)]
        public string? ErrorMessage { get; set; }

        /// <inheritdoc/>
        public long? TotalSize { get => EstimatedSize; set => EstimatedSize = value; }
    }
}
