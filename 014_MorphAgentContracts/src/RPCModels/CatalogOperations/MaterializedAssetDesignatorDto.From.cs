using Morph.FSContracts.Catalog;

namespace Morph.AgentContracts.RPCModels.CatalogOperations;

public partial class MaterializedAssetDesignatorDto
{
    /// <summary>
    /// The wire form of a materialized designator: its id, its path, or the root flag.
    /// </summary>
    public static MaterializedAssetDesignatorDto From(MaterializedAssetDesignator designator) => designator switch
    {
        null => throw new ArgumentNullException(nameof(designator)),
        MaterializedAssetDesignator.Id id => new MaterializedAssetDesignatorDto { Id = id.itemId },
        MaterializedAssetDesignator.Path path => new MaterializedAssetDesignatorDto { Path = path.itemPath },
        { IsCatalogRootDirectory: true } => new MaterializedAssetDesignatorDto { IsCatalogRootDirectory = true },
        _ => throw new ArgumentOutOfRangeException(nameof(designator))
    };
}
