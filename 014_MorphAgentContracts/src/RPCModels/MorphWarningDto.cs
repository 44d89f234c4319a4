/*
 * Protobuf warning pairing a message with a location, which may be any MorhpLocationDto subtype.
 */
using ProtoBuf;
namespace Morph.AgentContracts.RPCModels
{
    [ProtoContract]
    public class MorphWarningDto
    {
        [ProtoMember(1)]
        public MorhpLocationDto Location { get; set; }

        [ProtoMember(2)]
        public string Message { get; set; }

    }
}
