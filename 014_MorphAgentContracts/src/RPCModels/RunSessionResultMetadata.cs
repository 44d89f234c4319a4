using ProtoBuf;
using Morph.AgentContracts.Grpc.Streaming;

namespace Morph.AgentContracts.RPCModels
{
    /// <summary>
    /// Gives where a run session result is stored, its size and its segment layout.
    /// </summary>
    [ProtoContract]
    public class RunSessionResultMetadata : IHasTotalSize
    {
        /// <summary>
        /// The space where this run session results are stored.
        /// </summary>
        [ProtoMember(1)]
        public string SpaceName { get; set; }

        /// <summary>
        /// The name of the result table.
        /// </summary>
        [ProtoMember(2)]
        public string TableName { get; set; }

        /// <inheritdoc/>
        [ProtoMember(3)]
        public long? TotalSize { get; set; }

        /// <summary>
        /// The segments of the result data.
        /// </summary>
        [ProtoMember(4)]
        public List<ResultSegment> Segments { get; set; }
    }
}
