using ProtoBuf;
using Morph.AgentContracts.Grpc.Streaming;

namespace Morph.AgentContracts.RPCModels
{
    /// <summary>
    /// Metadata sent with each benchmark data chunk. The seed lets the receiver tell which
    /// synthetic payload the bytes belong to.
    /// </summary>
    [ProtoContract]
    public class BenchmarkDataMetadata : IHasTotalSize
    {
        /// <summary>
        /// Total size of the benchmark payload in bytes, if known.
        /// </summary>
        [ProtoMember(1)]
        public long? TotalSize { get; set; }

        /// <summary>
        /// Seed of the synthetic benchmark payload.
        /// </summary>
        [ProtoMember(2)]
        public int Seed { get; set; }
    }
}
