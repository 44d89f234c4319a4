/*
 * Collision outcomes; unnumbered Skip and Fail follow Overwrite as 1 and 2.
 */
namespace Morph.AgentContracts.RPCModels.CatalogOperations {

	public enum OnCollision {
		Overwrite = 0,
		Skip,
		Fail
	}
}
