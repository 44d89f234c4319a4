/*
 * Protobuf request that sets the short and long descriptions of a materialized asset in a space.
 */
using System.Diagnostics.CodeAnalysis;
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.CatalogOperations;

[ProtoContract]
[SuppressMessage("Usage", "CA1506:Avoid excessive class coupling")]
public class CatalogUpdateDescriptionsRpcRequestDto
{
    /// <summary>
    /// The numbers 1 to 4 are the field tags on the wire; renumbering breaks peers compiled with
    /// the current tags.
    /// </summary>
    [ProtoMember(1)]
    public string? SpaceName { get; set; }

    [ProtoMember(2)]
    public MaterializedAssetDesignatorDto? MaterializedAssetDesignator { get; set; }

    [ProtoMember(3)]
    public string? Description { get; set; }

    [ProtoMember(4)]
    public string? LongDescription { get; set; }
}
