using System.ComponentModel;

namespace Morph.CSContracts.Catalog;

/// <summary>
/// Describes Power BI asset target type
/// </summary>
public enum PowerBiAssetTargetType
{
	/// <summary>
	/// Report is zero, so an unset target defaults to Report.
	/// </summary>
	[Description("Report")]
	Report = 0,

	[Description("Dashboard")]
	Dashboard = 1
}
