using ProtoBuf;

namespace Morph.AgentContracts.RPCModels
{
    /// <summary>
    /// Chart dataset details returned with the data stream.
    /// </summary>
    [ProtoContract]
    public class CreateChartDatasetResponseDto
    {
        [ProtoMember(1)]
        public string FileName { get; set; }

        [ProtoMember(2)]
        public string ContentType { get; set; }

        [ProtoMember(3)]
        public long ContentLength { get; set; }

        [ProtoMember(4)]
        public DateTime? LastModified { get; set; }

        /// <summary>
        /// Dataset content as a stream rather than a byte array.
        /// </summary>
        [ProtoMember(5)]
        public System.IO.Stream DatasetStream { get; set; }
    }
}
