/*
 * Protobuf metadata for a license upload stream, holding only its optional total size.
 */
using ProtoBuf;
using Morph.AgentContracts.Grpc.Streaming;

namespace Morph.AgentContracts.RPCModels
{
    [ProtoContract]
    public class LicenseUploadMetadata : IHasTotalSize
    {
        [ProtoMember(1)]
        public long? TotalSize { get; set; }
    }
}
