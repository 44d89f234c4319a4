namespace Morph.AgentContracts.RPCModels.CatalogOperations {

	public enum AttachmentValueTypeDto {
		RawText = 0,
		CellText = 1,
		/// <summary>
		/// Nothing is 2, not 0, so an unset value reads as RawText.
		/// </summary>
		Nothing = 2
	}
}
