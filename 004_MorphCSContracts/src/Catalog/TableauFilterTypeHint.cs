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
	// The hints another version of the catalog client reads and writes (DateOrTime is Date; the
	// others are new values after the last).
	[Description("Date")]
	DateOrTime = Date,
	[Description("Any")]
	Any = 3,
	[Description("List")]
	List = 4,
}
