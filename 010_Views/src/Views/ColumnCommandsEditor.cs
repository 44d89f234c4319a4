/*
 * Binds the shared catalog command editor to the column commands of the current catalog item. The
 * base class drives the editing and calls back here: GetCommands reads the item's ColumnCommands,
 * CreateCommand supplies a new CatalogItemColumnCommand, the add and remove hooks mirror each edit
 * into that list, and SetCommands replaces it. Caption, header and empty-list text come from
 * localized resource strings.
 */
using System.Linq;

namespace Views;

internal sealed class ColumnCommandsEditor : CatalogCommandsControlBase
{
    public ColumnCommandsEditor() : base()
    {
    }

    protected override System.Collections.Generic.IEnumerable<Morph.CSContracts.Catalog.Commands.CatalogItemCommandBase> GetCommands()
    {
        return this.GetCatalogItem().ColumnCommands;
    }

    protected override Morph.CSContracts.Catalog.Commands.CatalogItemCommandBase CreateCommand()
    {
        return new Morph.CSContracts.Catalog.Commands.CatalogItemColumnCommand();
    }

    protected override void OnCommandAdded(Morph.CSContracts.Catalog.Commands.CatalogItemCommandBase command)
    {
        // The cast needs every command handed over to be a CatalogItemColumnCommand, as
        // CreateCommand produces; any other type throws InvalidCastException.
        this.GetCatalogItem().ColumnCommands.Add((Morph.CSContracts.Catalog.Commands.CatalogItemColumnCommand)command);
    }

    protected override void OnCommandRemoved(Morph.CSContracts.Catalog.Commands.CatalogItemCommandBase command)
    {
        this.GetCatalogItem().ColumnCommands.Remove((Morph.CSContracts.Catalog.Commands.CatalogItemColumnCommand)command);
    }

    protected override void SetCommands(System.Collections.Generic.IEnumerable<Morph.CSContracts.Catalog.Commands.CatalogItemCommandBase> commands)
    {
        // ToList builds a new list, so the item does not hold the sequence passed in; each element
        // must pass the same cast.
        this.GetCatalogItem().ColumnCommands = commands.Cast<Morph.CSContracts.Catalog.Commands.CatalogItemColumnCommand>().ToList();
    }

    protected override string GetCaption()
    {
        return Morph.CSContracts.Localization.Localizer.Localize(ResourceStrings.ResolveString(548547558));
    }

    protected override string GetHeader()
    {
        return Morph.CSContracts.Localization.Localizer.Localize(ResourceStrings.ResolveString(548547464));
    }

    protected override string GetEmptyMessage()
    {
        return Morph.CSContracts.Localization.Localizer.Localize(ResourceStrings.ResolveString(548547503));
    }
}
