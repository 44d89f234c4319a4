namespace Morph.AgentContracts.RPCModels.CatalogOperations {

	public enum AttachmentValueTypeDto {
		TextExpression = 0,
		CellText = 1,
		/// <summary>
		/// CellNothing is 2, not 0, so an unset value reads as TextExpression.
		/// </summary>
		CellNothing = 2
	}
}
