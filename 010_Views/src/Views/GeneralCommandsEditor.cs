/*
 * Binds the shared catalog command editor to the catalog item's GeneralCommands list. The base
 * class gets, adds, removes and replaces commands through these overrides, and the caption, header
 * and empty-list text are localized resource strings.
 */
using Morph.CSContracts.Catalog.Commands;
using Morph.CSContracts.Localization;

namespace Views;

internal sealed class GeneralCommandsEditor : CatalogCommandsControlBase
{
	protected override IEnumerable<CatalogItemCommandBase> GetCommands()
	{
		return GetCatalogItem().GeneralCommands;
	}
	protected override CatalogItemCommandBase CreateCommand()
	{
		return new CatalogItemGeneralCommand();
	}
	protected override void OnCommandAdded(CatalogItemCommandBase b)
	{
		// Because of the cast, only CatalogItemGeneralCommand instances, such as those made by
		// CreateCommand, can be added; any other command type throws InvalidCastException.
		GetCatalogItem().GeneralCommands.Add((CatalogItemGeneralCommand)b);
	}
	protected override void OnCommandRemoved(CatalogItemCommandBase b)
	{
		GetCatalogItem().GeneralCommands.Remove((CatalogItemGeneralCommand)b);
	}
	protected override void SetCommands(IEnumerable<CatalogItemCommandBase> b)
	{
		// Replaces the item's list with a new list built from b. Cast throws while the list is
		// built if any element is of another type.
		GetCatalogItem().GeneralCommands = b.Cast<CatalogItemGeneralCommand>().ToList();
	}

	protected override string GetCaption()
	{
		return Localizer.Localize(ResourceStrings.ResolveString(548547021));
	}

	protected override string GetHeader()
	{
		return Localizer.Localize(ResourceStrings.ResolveString(548547054));
	}

	protected override string GetEmptyMessage()
	{
		return Localizer.Localize(ResourceStrings.ResolveString(548546964));
	}
}
