using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.Journal
{
	/// <summary>
	/// Represents a request for changing journal configuration.
	/// </summary>
	public class ChangeJournalConfigurationRequestDto
	{
		/// <summary>
		/// Specified where will the journal be stored.
		/// </summary>
		[ JsonConverter( typeof( StringEnumConverter ) ) ]
		public JournalTargetDto JournalTarget { get; set; }

		/// <summary>
		/// Configuration of an external ODBC based journal. Required if the <see cref="JournalTargetDto"/> is set to <see cref="JournalTargetDto.ExternalODBC"/>.
		/// </summary>
		public JournalODBCConfigurationDto ExternalODBC { get; set; } = new JournalODBCConfigurationDto();
	}
}
