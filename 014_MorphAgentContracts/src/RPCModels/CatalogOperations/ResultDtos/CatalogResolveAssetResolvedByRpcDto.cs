/*
 * Two implicit values: Id is 0 and default, Path is 1.
 */
namespace Morph.AgentContracts.RPCModels.CatalogOperations.ResultDtos {

	public enum CatalogResolveAssetResolvedByRpcDto {
		Id,
		Path
	}
}
