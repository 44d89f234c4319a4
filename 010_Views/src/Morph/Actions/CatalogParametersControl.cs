/*
 * Adapts the shared call-parameter editor to catalog parameters. It turns off columns, allows a
 * first value, and keeps its items in a CatalogParameterCollection read through the base Items
 * property. For each underlying parameter it picks the value editor's helper: the date helper for
 * dates, an async file or folder picker for path parameters, and none for everything else.
 * SetParameters swaps in a new parameter set, then redraws the item list and updates which
 * controls are enabled.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Wpf.Common.Utils;
using System;
using System.Windows;
using Morph.CSContracts.Parameters;
using Views;
using Localization = Morph.CSContracts.Localization;

namespace Morph.Actions
{
    /// <summary>
    /// Control to define the catalog parameters
    /// </summary>
    internal class CatalogParametersControl : CallParametersControlBase
    {
        #region Construction

        public CatalogParametersControl()
        {
            AllowColumns = false;
            AllowFirstValue = true;
        }

        #endregion Construction

        #region Overrides

        /// <summary>
        /// Adds an item
        /// </summary>
        protected override CallParameterBase AddItem()
        {
            // New rows start as decimal-typed parameters and are put into the collection before
            // they are returned, so the base class gets an item that is already listed.
            var item = new CatalogParameter(TypifiedTextType.Decimal);
            CatalogParameters.Add(item);
            return item;
        }

        /// <summary>
        /// Removes an item
        /// </summary>
        protected override void RemoveItem(CallParameterBase item)
        {
            // The cast expects an item created by AddItem or taken from CatalogParameters; any
            // other CallParameterBase subtype throws InvalidCastException.
            CatalogParameters.Remove((CatalogParameter)item);
        }

        /// <summary>
        /// Sets the assign text
        /// </summary>
        protected override void SetAssignText()
        {
            tbAssign.Text = Localization.Localizer.Localize("CatalogAssignText");
        }

        /// <summary>
        /// Gets the message for a mis-assigned parameter
        /// </summary>
        protected override string ValidationParameterMessage
        {
            get { return Localization.Localizer.Localize("WrongCatalogParameter"); }
        }

        /// <summary>
        /// Reorders
        /// </summary>
        protected override bool Reorder()
        {
            // The reorder dialog is owned by the window that holds this control, and the result of
            // Sort is passed straight back to the base class.
            return ListReorderDialog<CatalogParameter>.Sort(CatalogParameters, "Parameters", null,
                Localization.Localizer.Localize<CallParametersControlBase>("ReorderCatalogParameters"), null,
                null, Window.GetWindow(this));
        }

        /// <summary>
        /// Returns the helper type for the given parameter
        /// </summary>
        protected override HelperKind GetHelperTypeForParameter(ParameterBase parameter)
        {
            // Checks run in order. A parameter that is neither a date nor a file or folder path
            // gets no helper.
            if (parameter is DateParameter)
            {
                return HelperKind.Date;
            }

            if (parameter is FilePathParameter || parameter is FolderPathParameter)
            {
                return HelperKind.Custom;
            }

            return HelperKind.None;
        }

        /// <summary>
        /// Configures the custom helper for the given underlying parameter
        /// </summary>
        protected override void ConfigureCustomHelper(Views.ParameterEditor2 ctlValue, ParameterBase parameter)
        {
            if (parameter is FilePathParameter)
            {
                // The picker button uses the folder_open image. Its callback returns the chosen
                // path to the editor.
                ctlValue.ShowAsyncInputPicker(
                    ResourceLoader.GetImage("folder_open"),
                    "OpenFile...",
                    async c =>
                    {
                        try
                        {
                            return await FileBrowserHelper2.PickAnyFileAsync(c, ctlValue);
                        }
                        catch (Exception e)
                        {
                            // A failure while picking is shown as an error and null is returned,
                            // so the exception does not leave the async callback.
                            MessageDialogs.ShowError(e.Message, this);
                            return null;
                        }
                    });
            }
            else if (parameter is FolderPathParameter)
            {
                // This branch works like the file branch but picks a directory.
                ctlValue.ShowAsyncInputPicker(
                    ResourceLoader.GetImage("folder_open"),
                    "Choose...",
                    async c =>
                    {
                        try
                        {
                            return await FileBrowserHelper2.PickDirectoryAsync(c, ctlValue, true);
                        }
                        catch (Exception e)
                        {
                            MessageDialogs.ShowError(e.Message, this);
                            return null;
                        }
                    });
            }
        }

        /// <summary>
        /// Sets the catalog parameters in the control
        /// </summary>
        public void SetParameters(ParameterBase[] parameters)
        {
            // A null array becomes an empty collection, so later code never meets a null
            // _parameters. The list refresh runs before the availability update so that the update
            // sees the new items.
            _parameters = parameters != null ? new ParameterCollection(parameters) : new ParameterCollection();
            WpfUtil.RefreshItemsControl(ctlParameters);
            SetAvailabilityOfControls();
        }

        #endregion Overrides

        #region Properties

        /// <summary>
        /// Gets/sets the defined catalog parameters
        /// </summary>
        public CatalogParameterCollection CatalogParameters
        {
            // The as cast gives null when Items holds another collection type. AddItem and
            // RemoveItem would then throw NullReferenceException.
            get { return Items as CatalogParameterCollection; }
            set { Items = value; }
        }

        #endregion Properties
    }
}
