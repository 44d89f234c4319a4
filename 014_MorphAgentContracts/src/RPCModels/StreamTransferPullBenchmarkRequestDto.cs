using ProtoBuf;
namespace Morph.AgentContracts.RPCModels
{
    /// <summary>
    /// Asks for a pull benchmark. Transport and sink mode pick what is measured, and the size and
    /// seed shape the synthetic payload.
    /// </summary>
    [ProtoContract]
    public class StreamTransferPullBenchmarkRequestDto
    {
        /// <summary>
        /// The transport to measure.
        /// </summary>
        [ProtoMember(1)]
        public StreamTransferBenchmarkTransportDto Transport { get; set; }

        /// <summary>
        /// Where the received bytes go.
        /// </summary>
        [ProtoMember(2)]
        public StreamTransferBenchmarkSinkModeDto SinkMode { get; set; }

        /// <summary>
        /// Target payload size in bytes.
        /// </summary>
        [ProtoMember(3)]
        public long TotalSize { get; set; }

        /// <summary>
        /// Seed of the synthetic payload.
        /// </summary>
        [ProtoMember(4)]
        public int Seed { get; set; }
    }
}
