/*
 * Protobuf error subtype adding a parameter name and error source, serialized through
 * MorphErrorDto's ProtoInclude tag 100.
 */
using ProtoBuf;
namespace Morph.AgentContracts.RPCModels
{
    [ProtoContract]
    public class MorphParameterErrorDto : MorphErrorDto
    {
        [ProtoMember(5)]
        public string ParameterName { get; set; }
        [ProtoMember(6)]
        public MorphParameterErrorSourceDto ParameterErrorSource { get; set; }
    }
}
