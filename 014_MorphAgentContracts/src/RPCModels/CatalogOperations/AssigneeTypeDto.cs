namespace Morph.AgentContracts.RPCModels.CatalogOperations {
	public enum AssigneeTypeDto {
		/// <summary>
		/// Nobody represents an issue without assignee.
		/// </summary>
		Nobody = 0,
		/// <summary>
		/// The values are explicit and travel as integers, so keep them unchanged.
		/// </summary>
		Username = 1,
		UserId = 2
	}
}
