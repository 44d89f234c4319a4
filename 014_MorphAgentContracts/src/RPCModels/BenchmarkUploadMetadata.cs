using ProtoBuf;
using Morph.AgentContracts.Grpc.Streaming;

namespace Morph.AgentContracts.RPCModels
{
    /// <summary>
    /// Describes a benchmark upload. TotalSize is nullable so a sender that does not know the
    /// length can leave it unset.
    /// </summary>
    [ProtoContract]
    public class BenchmarkUploadMetadata : IHasTotalSize
    {
        /// <summary>
        /// Controls where uploaded benchmark bytes go.
        /// </summary>
        [ProtoMember(1)]
        public StreamTransferBenchmarkSinkModeDto SinkMode { get; set; } = default!;

        /// <summary>
        /// Total size of the upload in bytes, if known.
        /// </summary>
        [ProtoMember(2)]
        public long? TotalSize { get; set; }
    }
}
