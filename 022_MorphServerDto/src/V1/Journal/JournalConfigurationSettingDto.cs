using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.Journal
{
	/// <summary>
	/// Journal configuration info.
	/// </summary>
	public class JournalConfigurationSettingDto
	{
		/// <summary>
		/// Specifies where the journal is stored.
		/// </summary>
		[JsonConverter( typeof( StringEnumConverter ) )]
		public JournalTargetDto JournalTarget { get; set; }

		/// <summary>
		/// Configuration of an external ODBC based journal.
		/// </summary>
		public JournalODBCConfigurationDto ExternalODBC { get; set; } = new JournalODBCConfigurationDto();
	}
}
