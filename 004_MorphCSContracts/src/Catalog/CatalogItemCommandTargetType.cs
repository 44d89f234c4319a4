using System.ComponentModel;

namespace Morph.CSContracts.Catalog;

/// <summary>
/// Denotes if the command is applied to any asset or to the special Module asset
/// </summary>
public enum CatalogItemCommandTargetType
{
	/// <summary>
	/// The enum member is Item but its display label is "Asset"; UI text comes from the
	/// Description, not the member name.
	/// </summary>
	[Description("Asset")]
	Item = 0,

	[Description("Module")]
	Module = 1,
	// The names another version of the catalog client uses for the same two targets.
	[Description("Asset")]
	CatalogItem = Item,
	[Description("Module")]
	MorphCommand = Module,
	// The names the desktop's catalog command dialog uses: a direct target (the item, its action from its result
	// type) and a special one (a module command, its action picked from the dialog's list).
	[Description("Asset")]
	Direct = Item,
	[Description("Module")]
	Special = Module,
}
