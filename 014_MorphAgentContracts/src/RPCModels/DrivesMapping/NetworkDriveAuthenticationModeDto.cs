namespace Morph.AgentContracts.RPCModels.DrivesMapping {
	/// <summary>
	/// Default is 0, so leaving the mode unset selects it rather than UserCredentials.
	/// </summary>
	public enum NetworkDriveAuthenticationModeDto {
		/// <summary>
		/// Default mode will use the Dispatcher protocol (http or https)
		/// </summary>
		Default = 0,

		/// <summary>
		/// UserCredentials mode uses user-credentials authentication for establishing the network connection.
		/// </summary>
		UserCredentials = 1
	}
}
