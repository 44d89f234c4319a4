/*
 * Protobuf value and label pair; both default to empty strings rather than null.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.ProjectServices {
    [ProtoContract]
    public sealed class ParameterValueListItemDto {
        [ProtoMember(1)] public string Value { get; set; } = string.Empty;
        [ProtoMember(2)] public string Label { get; set; } = string.Empty;
    }
}
