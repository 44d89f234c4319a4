namespace Morph.AgentContracts.RPCModels.CatalogOperations {
	/// <summary>
	/// Defines how asset resolution picks between catalog path and ID when both are provided.
	/// </summary>
	public enum CatalogResolveAssetStrategyRpcDto {
		/// <summary>
		/// This is the zero default, so with no strategy set the ID is tried before the path.
		/// </summary>
		PreferIdThenPath = 0,
		PreferPathThenId = 1,
		IdOnly = 2,
		PathOnly = 3
	}
}
