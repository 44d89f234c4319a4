/*
 * Dependency modes whose Description texts differ from the member names: All reads as Always, and
 * None reads as Never.
 */
namespace Morph;

using System.ComponentModel;

internal enum ModuleDiagramDependencyMode {
	[Description("Always")]
	All = 0,
	[Description("Selected group only")]
	SelectedGroup = 1,
	[Description("Never")]
	None = 2
}
