/*
 * Edits a list of catalog parameters on top of a shared parameter editor base, supplying its add,
 * remove, hint, empty-name message and add-gating hooks. Each add and remove acts on the
 * collection returned by GetCatalogParameters, so SetCatalogParameters must have supplied a
 * CatalogParameterCollection first.
 */
#pragma warning disable CS1591
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System.Windows;

namespace App.Views
{
    internal sealed class CatalogParameterEditor : ParameterEditorBase
    {
        public CatalogParameterEditor()
        {
            ShowValues = false;
            ShowFirstInput = true;
        }

        protected override CallParameterBase AddNewParameter()
        {
            // New parameters start with text-typed values, and the returned object is the same one
            // inserted into the collection.
            var parameter = new CatalogParameter(TypifiedTextType.Text);
            GetCatalogParameters().Add(parameter);
            return parameter;
        }

        protected override void RemoveParameter(CallParameterBase e)
        {
            // The cast throws if the item passed in is not a CatalogParameter.
            GetCatalogParameters().Remove((CatalogParameter)e);
        }

        protected override void RefreshState()
        {
            HintText.Text = Localizer.Localize("CatalogParametersHint");
        }

        protected override string GetEmptyNameMessage()
        {
            return Localizer.Localize("EmptyCatalogParameterName");
        }

        protected override bool CanAddParameter()
        {
            return ItemSelectionDialog<CatalogParameter>.CheckNames(GetCatalogParameters(), "CatalogParameter", null, Localizer.Localize<ParameterEditorBase>("AddParameter"), null, null, Window.GetWindow(this));
        }

        public void SetParameters(ParameterBase[] e)
        {
            // A null array yields an empty collection, so Parameters is not left null here.
            Parameters = e != null ? new ParameterCollection(e) : new ParameterCollection();
            WpfUtil.RefreshItemsControl(ParameterList);
            UpdateButtons();
        }

        public CatalogParameterCollection GetCatalogParameters()
        {
            // Uses as, so an item source of any other type gives null rather than an exception.
            return GetParameterItems() as CatalogParameterCollection;
        }

        public void SetCatalogParameters(CatalogParameterCollection e)
        {
            SetParameterItems(e);
        }
    }
}
