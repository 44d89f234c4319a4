using System.ComponentModel;

namespace Morph.CSContracts
{
	/// <summary>
	/// Explicit numbers keep each member's value fixed if members are reordered.
	/// </summary>
	public enum FilterFacetType
	{
		/// <summary>
		/// Displayed as "Values", not the member name.
		/// </summary>
		[Description("Values")] Basic = 0,
		[Description("Profiler")] Profiler = 1,
		[Description("Time periods")] TimePeriods = 2,
		[Description("Thresholds")] Thresholds = 3,
		[Description("Text length")] TextLength = 4,
		[Description("Regex")] Regex = 5,
		// The names the filter control and the filters panel read: each facet by the kind of column it filters, and
		// None for a filter given no facet, which shows the values facet
		[Description("Values")] Text = Basic,
		[Description("Profiler")] Number = Profiler,
		[Description("Time periods")] DateTime = TimePeriods,
		[Description("Thresholds")] Boolean = Thresholds,
		[Description("Text length")] Records = TextLength,
		[Description("Regex")] Expression = Regex,
		[Description("Values")] None = Basic,
	}
}
