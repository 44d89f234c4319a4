using ProtoBuf;
using Morph.AgentContracts.Grpc.Streaming;

namespace Morph.AgentContracts.RPCModels
{
    /// <summary>
    /// Metadata for the run session input data stream.
    /// </summary>
    [ProtoContract]
    public class InputDataMetadata : IHasTotalSize
    {
        /// <inheritdoc/>
        [ProtoMember(1)]
        public long? TotalSize { get; set; }
    }
}
