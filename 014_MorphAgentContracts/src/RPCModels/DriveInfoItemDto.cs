/*
 * Sealed protobuf entry describing one drive: its name, readiness, volume label and an error text.
 */
using ProtoBuf;
namespace Morph.AgentContracts.RPCModels
{
    [ProtoContract]
    public sealed class DriveInfoItemDto
    {
        [ProtoMember(1)]
        public string Name { get; set; }

        [ProtoMember(2)]
        public bool IsReady { get; set; }

        [ProtoMember(3)]
        public string VolumeLabel { get; set; }

        [ProtoMember(4)]
        public string Error { get; set; }
    }
}
