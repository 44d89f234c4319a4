using ProtoBuf;
using Morph.AgentContracts.Grpc.Streaming;

namespace Morph.AgentContracts.RPCModels
{
    
    /// <summary>
    /// A segment of the serialized result data.
    /// </summary>
    [ProtoContract]
    public sealed class ResultSegment
    {
        /// <summary>
        /// Kind of data held in this segment.
        /// </summary>
        [ProtoMember(1)]
        public ResultSegmentKind Kind { get; set; }

        /// <summary>
        /// The length of the segment in bytes.
        /// </summary>
        [ProtoMember(2)]
        public long ByteLength { get; set; }
    }

    /// <summary>
    /// One streamed piece of run session result data. How the bytes split into parts is described
    /// by the metadata's Segments.
    /// </summary>
    [ProtoContract]
    public class RunSessionResultChunk : IChunkedResponse<RunSessionResultMetadata>
    {
        /// <summary>
        /// A chunk of data
        /// </summary>
        [ProtoMember(1)]
        public byte[] Data { get; set; } = default!;

        /// <summary>
        /// The metadata for the response
        /// </summary>
        [ProtoMember(2)]
        public RunSessionResultMetadata Metadata { get; set; } = default!;
    }
}
