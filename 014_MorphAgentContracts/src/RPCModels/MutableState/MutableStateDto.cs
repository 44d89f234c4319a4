/*
 * One stored mutable state record: its key, its value as an XML string, and a LastUpdated value
 * carried as a string.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.MutableState;

[ProtoContract]
public sealed class MutableStateDto
{
    [ProtoMember(1)]
    public MutableStateKeyDto Key
    {
        get;
        set;
    }

    [ProtoMember(2)]
    public string XmlValue
    {
        get;
        set;
    }

    [ProtoMember(3)]
    public string LastUpdated
    {
        get;
        set;
    }
}
