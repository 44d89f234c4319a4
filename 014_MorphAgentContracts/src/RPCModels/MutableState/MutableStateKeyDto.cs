/*
 * Key of a mutable state record, made of a connector Guid, a TypeId string and a DynamicId string.
 */
using System;

using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.MutableState;

[ProtoContract]
public sealed class MutableStateKeyDto
{
    [ProtoMember(1)]
    public Guid ConnectorId
    {
        get;
        set;
    }

    [ProtoMember(2)]
    public string TypeId
    {
        get;
        set;
    }

    [ProtoMember(3)]
    public string DynamicId
    {
        get;
        set;
    }
}
