/*
 * Protobuf metadata for a project upload stream, holding only its optional total size.
 */
using ProtoBuf;
using Morph.AgentContracts.Grpc.Streaming;

namespace Morph.AgentContracts.RPCModels
{
    [ProtoContract]
    public class ProjectUploadMetadata : IHasTotalSize
    {
        [ProtoMember(1)]
        public long? TotalSize { get; set; }
    }
}
