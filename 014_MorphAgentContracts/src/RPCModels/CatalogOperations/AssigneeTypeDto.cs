namespace Morph.AgentContracts.RPCModels.CatalogOperations {
	public enum AssigneeTypeDto {
		/// <summary>
		/// None represents an issue without assignee.
		/// </summary>
		None = 0,
		/// <summary>
		/// The values are explicit and travel as integers, so keep them unchanged.
		/// </summary>
		UserName = 1,
		UserId = 2
	}
}
