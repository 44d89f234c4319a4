namespace Morph.Server.Dto.V1.Journal
{
	/// <summary>
	/// Represents a single journal DSN information.
	/// </summary>
	public sealed class AvailableJournalDSNDto
	{
		/// <summary>
		/// DSN name.
		/// </summary>
		public string dataSourceName { get; set; }
		/// <summary>
		/// Database software system name.
		/// </summary>
		public string dbType { get; set; }
		/// <summary>
		/// Contains error message if this driver is not functional.
		/// </summary>
		public string error { get; set; }
	}
}
