/*
 * Request to set a text value on a materialized asset in a space, serialized through data-contract
 * attributes rather than protobuf ones.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Morph.AgentContracts.RPCModels.CatalogOperations;

/// <summary>
/// Name and Namespace fix the contract's identity, so renaming the class leaves the wire name
/// unchanged; each member's Order fixes where it is serialized.
/// </summary>
[DataContract(Namespace = "http://Morph.AgentContracts.RPCModels", Name = "CatalogSetStateValueRpcRequestDto")]
[SuppressMessage("Usage", "CA1506:Avoid excessive class coupling")]
public class CatalogSetStateValueRpcRequestDto
{
    [DataMember(Order = 1)]
    public string? SpaceName { get; set; }

    [DataMember(Order = 2)]
    public MaterializedAssetDesignatorDto? MaterializedAssetDesignator { get; set; }

    [DataMember(Order = 3)]
    public string? Value { get; set; }
}
