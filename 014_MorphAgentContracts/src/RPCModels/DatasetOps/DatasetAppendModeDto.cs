namespace Morph.AgentContracts.RPCModels.DatasetOps {

	/// <summary>
	/// An unset mode reads as AddNewColumns (0), which adds columns rather than failing.
	/// </summary>
	public enum DatasetAppendModeDto {
		/// <summary>
		/// Add those columns that don't exist.
		/// </summary>
		AddNewColumns = 0,


		/// <summary>
		/// Log/Message about non-matching columns, continue with the added ones.
		/// </summary>
		IgnoreAndWarn = 1,


		/// <summary>
		/// Fail the whole operation if there are missing columns.
		/// </summary>
		Fail = 2
	}
}
