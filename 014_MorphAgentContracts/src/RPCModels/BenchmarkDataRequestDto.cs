using ProtoBuf;
namespace Morph.AgentContracts.RPCModels
{
    /// <summary>
    /// Request for a synthetic benchmark payload.
    /// </summary>
    [ProtoContract]
    public class BenchmarkDataRequestDto
    {
        /// <summary>
        /// Value a sender puts in RequestVersion so the receiver can tell which request layout it
        /// is reading.
        /// </summary>
        public const int CurrentRequestVersion = 1;

        /// <summary>
        /// Requested payload size in bytes. Unlike the metadata's TotalSize, it is not nullable
        /// here.
        /// </summary>
        [ProtoMember(1)]
        public long TotalSize { get; set; }

        /// <summary>
        /// Seed of the synthetic payload.
        /// </summary>
        [ProtoMember(2)]
        public int Seed { get; set; }

        /// <summary>
        /// Left at zero when an older sender omits it, because protobuf defaults missing integers
        /// to zero.
        /// </summary>
        [ProtoMember(3)]
        public int RequestVersion { get; set; }
    }
}
