/*
 * Protobuf carrier for a drive's free bytes available, as an unsigned 64-bit value.
 */
using ProtoBuf;
namespace Morph.AgentContracts.RPCModels
{
    [ProtoContract]
    public class DriveMetadataDto
    {
        [ProtoMember(1)]
        public ulong FreeBytesAvailable { get; set; }
    }
}
