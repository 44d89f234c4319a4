namespace Morph.Server.Dto.V1.Journal
{
	/// <summary>
	/// Represents a state of the system journal.
	/// </summary>
	public class JournalStatusDto
	{
		/// <summary>
		/// Flag indicating that a retry operation could be executed. This flag depends on many things, including a current DSN state, storage drivers state, administrative permissions and licensing.
		/// </summary>
		public bool CanRetryExternalJournal { get; set; }
		
		/// <summary>
		/// List of system level errors related to the selected journal mode, if any error blocks the journal from working properly.
		/// </summary>
		public string[] InternalJournalErrors { get; set; } = new string[] {};

		/// <summary>
		/// List of system level errors related to external journal connection (if the external journal is configured) including licensing and permissions issues.
		/// </summary>
		public string[] ExternalJournalErrors { get; set; } = new string[] {};
	}
}
