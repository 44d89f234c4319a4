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
	}
}
