using System.ComponentModel;

namespace Morph.CSContracts.Catalog;

/// <summary>
/// Hint for the kind of value a Tableau filter takes; TextOrNumber is zero and is the default.
/// </summary>
public enum TableauFilterTypeHint
{
	[Description("Text or Number")]
	TextOrNumber = 0,

	[Description("Date")]
	Date = 1,

	[Description("Boolean")]
	Boolean = 2,
}
