/*
 * Protobuf metadata for a partial result stream, identified by a string id with an optional total
 * size.
 */
using ProtoBuf;
using Morph.AgentContracts.Grpc.Streaming;

namespace Morph.AgentContracts.RPCModels
{
    [ProtoContract]
    public class PartialResultMetadata : IHasTotalSize
    {
        [ProtoMember(1)]
        public string Id { get; set; }

        /// <inheritdoc/>
        [ProtoMember(2)]
        public long? TotalSize { get; set; }
    }
}
