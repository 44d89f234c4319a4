/*
 * Six catalog view modes with fixed values, each with its display label in a Description
 * attribute.
 */
namespace Morph;

using System.ComponentModel;

internal enum CatalogViewMode {
	[Description("All assets")]
	All = 0,
	[Description("Metrics")]
	Metrics = 1,
	[Description("Datasets")]
	Datasets = 2,
	[Description("Files")]
	Files = 3,
	[Description("Web links")]
	Urls = 4,
	[Description("Workflows")]
	Workflows = 5
}
