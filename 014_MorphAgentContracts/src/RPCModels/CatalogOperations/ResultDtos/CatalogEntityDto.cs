using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.CatalogOperations.ResultDtos;

/// <summary>
/// What a retrieve result tells of the retrieved catalog item.
/// </summary>
[ProtoContract]
public class CatalogEntityDto
{
    [ProtoMember(1)]
    public bool CanBeComputed { get; set; }
}
