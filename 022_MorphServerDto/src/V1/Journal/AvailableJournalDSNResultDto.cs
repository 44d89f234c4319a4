using System.Collections.Generic;

namespace Morph.Server.Dto.V1.Journal
{
	/// <summary>
	/// Represents a result containing available journal DSNs.
	/// </summary>
	public sealed class AvailableJournalDSNResultDto
	{
		/// <summary>
		/// Available DSN entries.
		/// </summary>
		public List<AvailableJournalDSNDto> Values { get; set; } = new List<AvailableJournalDSNDto>();
	}
}
