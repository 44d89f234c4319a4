/*
 * Backs the generic paged parameter editor with the ColumnCommands list of the redirect returned
 * by Redirect(). The base class reads, adds, removes and replaces commands through these overrides
 * and shows localized column headers. Every command created here is a CatalogItemColumnCommand,
 * which the downcasts in the add, remove and replace overrides rely on.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions.HttpResponse;
using Morph.CSContracts.Catalog.Commands;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Pipelines;
using System.Collections.Generic;
using System.Linq;

namespace Morph.Destinations.HttpResponse.UserControls
{
    /// <summary>
    /// Edits the column commands of an http response redirect.
    /// </summary>
    internal sealed class HttpResponseRedirectEditorView_ResponsePostbackEditor : PagedParameterCreatorEditor
    {
        public HttpResponseRedirectEditorView_ResponsePostbackEditor() : base()
        {

        }
        protected override IEnumerable<CatalogItemCommandBase> LocalCatalogItemCommands()
        {
            // Returns the live list rather than a copy, so the base sees additions and removals at
            // once.
            return this.Redirect().ColumnCommands;
        }

        protected override CatalogItemCommandBase CreateNewCommand()
        {
            return new CatalogItemColumnCommand();
        }
        protected override void AddCommandToCatalog(CatalogItemCommandBase ri)
        {
            // A command of any other subtype throws InvalidCastException here.
            this.Redirect().ColumnCommands.Add((CatalogItemColumnCommand)ri);
        }

        protected override void RemoveCommandFromCatalog(CatalogItemCommandBase ri)
        {
            this.Redirect().ColumnCommands.Remove((CatalogItemColumnCommand)ri);
        }

        protected override void SetCatalogCommands(IEnumerable<CatalogItemCommandBase> en)
        {
            // The List constructor enumerates the lazy Cast at once, so a command of another type
            // throws before ColumnCommands is replaced, and the old list stays in place.
            this.Redirect().ColumnCommands = new System.Collections.Generic.List<CatalogItemColumnCommand>(en.Cast<CatalogItemColumnCommand>());
        }

        protected override string HeaderCommand
        {
            get
            {
                return Localizer.Localize("Parameters");
            }
        }

        protected override string HeaderValue
        {
            get
            {
                return Localizer.Localize("Value");
            }
        }

        protected override string HeaderParameterName
        {
            get
            {
                return Localizer.Localize("Name");
            }
        }

    }
}
