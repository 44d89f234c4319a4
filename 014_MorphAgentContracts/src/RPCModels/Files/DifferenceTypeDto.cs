namespace Morph.AgentContracts.RPCModels.Files {
	/// <summary>
	/// An enumeration marking the type of metadata accessibility.
	/// </summary>
	public enum DifferenceTypeDto {
		/// <summary>
		/// The values are explicit, so new kinds must take unused numbers instead of shifting
		/// these.
		/// </summary>
		FileAdded = 0,
		FileModified = 1,
		FileMissing = 2,
		FileAccessError = 3,
		FolderAccessError = 4
	}
}
