using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Journal
{
	/// <summary>
	/// Represents a configuration object for external ODBC-compatible journal.
	/// </summary>
	public class JournalODBCConfigurationDto
	{
		/// <summary>
		/// Flag indicating that the password is already set.
		/// </summary>
		public bool HasPassword { get; set; }

		/// <summary>
		/// Name of a Data Source
		/// </summary>
		[ Required( ErrorMessage = "Required field." ) ]
		public string dsn { get; set; } = "";

		/// <summary>
		/// Type of the database to use.
		/// </summary>
		[ Required( ErrorMessage = "Required field." ) ]
		public string sqldialect { get; set; } = "";

		/// <summary>
		/// Account name to use when connecting to a database.
		/// </summary>
		public string account { get; set; } = "";

		/// <summary>
		/// Password to use when connecting to a database.
		/// </summary>
		public string NewPassword { get; set; } = "";
	}
}
