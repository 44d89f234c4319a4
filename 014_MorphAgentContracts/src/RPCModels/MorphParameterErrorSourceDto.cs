namespace Morph.AgentContracts.RPCModels {

	/// <summary>
	/// The values are explicit and sent as integers, so existing members must never be renumbered.
	/// </summary>
	public enum MorphParameterErrorSourceDto {
		/// <summary>
		/// Property not set, temporary state.
		/// </summary>
		Unspecified = 0,


		Validation = 1,


		Evaluation = 2
	}
}
