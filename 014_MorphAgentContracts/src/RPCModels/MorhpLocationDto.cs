/*
 * Abstract protobuf location with a description; ProtoInclude tag 100 lets the nested TextLocation
 * subtype, which adds text, round-trip polymorphically.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels
{
    [ProtoContract]
    [ProtoInclude(100, typeof(TextLocation))]
    public abstract class MorhpLocationDto
    {
        [ProtoMember(1)]
        public string Description { get; set; }


        [ProtoContract]
        public sealed class TextLocation : MorhpLocationDto
        {
            [ProtoMember(2)]
            public string Text { get; set; }
        }
    }
}
