using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.CatalogOperations.ResultDtos;

/// <summary>
/// The space a retrieved catalog item belongs to.
/// </summary>
[ProtoContract]
public class CatalogServerSpaceDto
{
    [ProtoMember(1)]
    public string? Name { get; set; }

    [ProtoMember(2)]
    public string? PublicFolder { get; set; }
}
