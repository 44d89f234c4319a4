/*
 * Record to write: key, XML value, LastUpdated, and UpdateStrategy and OverwriteBehavior. The last
 * two are free strings rather than enums, so the contract itself does not restrict their values.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.MutableState;

[ProtoContract]
public sealed class SetMutableStateDto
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

    [ProtoMember(4)]
    public string UpdateStrategy
    {
        get;
        set;
    }

    [ProtoMember(5)]
    public string OverwriteBehavior
    {
        get;
        set;
    }
}
