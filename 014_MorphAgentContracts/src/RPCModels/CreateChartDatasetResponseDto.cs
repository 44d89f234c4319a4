/*
 * Protobuf response describing a created chart dataset file, whose content crosses the wire as
 * bytes but is exposed as a stream.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels
{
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
        /// Not serialized directly; protobuf-net reaches it through DatasetBytes at field 5.
        /// </summary>
        public System.IO.Stream DatasetStream { get; set; }

        [ProtoMember(5)]
        private byte[] DatasetBytes
        {
            get
            {
                if (DatasetStream == null) return null;
                if (DatasetStream is System.IO.MemoryStream memory) return memory.ToArray();
                using var copy = new System.IO.MemoryStream();
                // CopyTo reads from the stream's current position onward.
                DatasetStream.CopyTo(copy);
                return copy.ToArray();
            }
            // Received bytes are wrapped in a new MemoryStream.
            set { DatasetStream = value == null ? null : new System.IO.MemoryStream(value); }
        }
    }
}
