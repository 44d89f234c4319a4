/*
 * Holds one connector in serialized form: a name, a class name, an XML payload and an integer
 * project version.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Repository;

[ProtoContract]
public sealed class SerializedConnectorDataDto
{
    [ProtoMember(1)] public string Name { get; set; } = null!;
    /// <summary>
    /// Class carries tag 3 although it is declared before XmlValue, which carries tag 2.
    /// </summary>
    [ProtoMember(3)] public string Class { get; set; } = "";
    [ProtoMember(2)] public string XmlValue { get; set; } = null!;

    [ProtoMember(4)] public int ProjectVersion { get; set; }
}
