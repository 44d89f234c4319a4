/// CatalogItemConfiguration implementation that represents no supplemental configuration
/// for an asset.

using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Catalog;

/// <summary>
/// CatalogItemConfiguration implementation that represents no additional configuration
/// for an asset. The <see cref="Save"/> method returns <c>null</c>/<c>nothing</c>.
/// </summary>
public class NoCatalogItemConfiguration : CatalogItemConfiguration
{
	public NoCatalogItemConfiguration()
	{ }

	public override XElement? Save()
	{
		// Returning null signals that there is no configuration to persist, so callers of Save
		// must handle a null element.
		return null;
	}

}
