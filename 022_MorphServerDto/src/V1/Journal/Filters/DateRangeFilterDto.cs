using System;

namespace Morph.Server.Dto.V1.Journal.Filters
{
	/// <summary>
	/// Date range filter definition.
	/// </summary>
	public sealed class DateRangeFilterDto
	{
		/// <summary>
		/// Left border of the range, inclusive.
		/// </summary>
		public DateTime From { get; set; }
		/// <summary>
		/// Right border of the range, inclusive.
		/// </summary>
		public DateTime Till { get; set; }
	}
}
