/*
 * Protobuf metadata for a datatypes map stream, carrying only the optional total size in bytes.
 */
using ProtoBuf;
using Morph.AgentContracts.Grpc.Streaming;

namespace Morph.AgentContracts.RPCModels
{
    [ProtoContract]
    public class DatatypesMapMetadata : IHasTotalSize
    {
        /// <inheritdoc/>
        [ProtoMember(1)]
        public long? TotalSize { get; set; }
    }
}
