/*
 * Protobuf result of a stream transfer benchmark: bytes moved, elapsed milliseconds, throughput in
 * megabytes per second and the sink mode used.
 */
using ProtoBuf;
namespace Morph.AgentContracts.RPCModels
{
    [ProtoContract]
    public class StreamTransferBenchmarkResultDto
    {
        [ProtoMember(1)]
        public long BytesTransferred { get; set; }

        [ProtoMember(2)]
        public double ElapsedMilliseconds { get; set; }

        [ProtoMember(3)]
        public double ThroughputMegabytesPerSecond { get; set; }

        [ProtoMember(4)]
        public StreamTransferBenchmarkSinkModeDto SinkMode { get; set; }
    }
}
