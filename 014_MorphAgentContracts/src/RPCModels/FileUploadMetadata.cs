/*
 * Protobuf metadata for a file upload stream: the destination path and an optional total size.
 */
using ProtoBuf;
using Morph.AgentContracts.Grpc.Streaming;

namespace Morph.AgentContracts.RPCModels
{
    [ProtoContract]
    public class FileUploadMetadata : IHasTotalSize
    {
        [ProtoMember(1)]
        public string DestFilePath { get; set; } = default!;

        [ProtoMember(2)]
        public long? TotalSize { get; set; }
    }
}
