/*
 * Asks for one catalog asset in a space to be resolved by an optional id or path; Strategy is a
 * non-nullable enum, so an absent field reads as its zero value.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.CatalogOperations;

[ProtoContract]
public class CatalogResolveAssetRpcRequestDto
{
    [ProtoMember(1)]
    public string? SpaceName { get; set; }

    [ProtoMember(2)]
    public Guid? AssetId { get; set; }

    [ProtoMember(3)]
    public string? AssetPath { get; set; }

    [ProtoMember(4)]
    public CatalogResolveAssetStrategyRpcDto Strategy { get; set; }
}
