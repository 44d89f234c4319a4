using System.ComponentModel;

namespace Morph.CSContracts.Catalog;

/// <summary>
/// Represents a colored area on the metric indicator
/// </summary>
public enum CatalogMetricZone
{
	/// <summary>
	/// Bad is shown to users as "Poor"; the label differs from the member name.
	/// </summary>
	[Description("Good")]
	Good = 0,

	[Description("Poor")]
	Bad = 1,

	[Description("Neutral")]
	Neutral = 2,

	[Description("Unknown")]
	Unknown = 3
}
