/*
 * Runs a two-step modal dialog that lets the user pick a catalog item and fill in its parameters,
 * and turns the choice into a RetrieveCatalogItemAction. When the window loads, it starts loading
 * the catalog into the file browser control asynchronously. Continue either fetches the selected
 * item's parameters from the catalog server and shows the parameter editor, or builds the action
 * at once for an item without parameters. The _isParametersStep flag decides which controls are
 * visible, and SetAvailabilityOfControls is re-run after each change to it.
 * ShowRetrieveCatalogItemDialog returns the action only when the dialog closed with a true result.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Parameters;
using Morph.DataDrivers.MorphServer;
using Morph.Wpf.Common.OptionsDialog;
using Morph.Wpf.Common.Utils;
using Microsoft.FSharp.Core;
using Views;

namespace Morph.Catalog
{
    internal partial class RetrieveCatalogItemDialog : DialogWindowBase
    {
        // Fields

        private CancellationTokenSource _ctsFileBrowser;
        private bool _isParametersStep; // false - item browse step, true - show item parameters

        // Properties

        public CatalogRequest FileBrowser { get; private set; }
        public RetrieveCatalogItemAction Action { get; private set; }
        /// <summary>
        /// Null when nothing is selected or when the selected entry's Tag is not a CatalogItem.
        /// </summary>
        private CatalogItem Item => ctlFileBrowser?.GetSelectedFile()?.Tag as CatalogItem;

        // Methods

        public RetrieveCatalogItemDialog()
        {
            InitializeComponent();
            // Restores the saved window location and size; SaveSettings writes them back to the
            // same settings object in OnClosing.
            ReadSettings();
        }

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            ctlFileBrowser.SetFolderImageKey(ResourceStrings.GetString(-1197613654));
            ctlFileBrowser.SetFileImageKey(ResourceStrings.GetString(-1197663711));
            // StartBrowsing is async void, so it returns while the catalog is still loading, and
            // the next call runs with no selection, leaving Continue disabled.
            StartBrowsing();
            SetAvailabilityOfControls();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            ResizeMode = ResizeMode.CanResizeWithGrip;
            // Manual sizing with a resize grip lets the user resize the window instead of it
            // following its content.
            SizeToContent = SizeToContent.Manual;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Stops catalog loading that is still running, through the token handed to the browser
            // in StartBrowsing.
            _ctsFileBrowser?.Cancel();
            SaveSettings();
            base.OnClosing(e);
        }

        private async void StartBrowsing()
        {
            _ctsFileBrowser = new CancellationTokenSource();
            FileBrowser = new CatalogRequest(true, this);
            ctlFileBrowser.Focus();

            // The token is set before loading starts so that closing the window can cancel that
            // load.
            ctlFileBrowser.SetCancellationToken(_ctsFileBrowser.Token);
            await ctlFileBrowser.LoadBrowserAsync(this.FileBrowser);
        }

        private void ctlFileBrowser_SelectionChanged(object sender, EventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void ctlFileBrowser_OperationException(object sender, BrowserErrorArgs e)
        {
            Loggers.App.Error(e.Error, e.OperationTag ?? string.Empty);
            // A null OperationTag is logged as an empty string, and the message then reads "Error
            // during ." with nothing between the words.
            ErrorDisplay.ShowError($"Error during {e.OperationTag?.ToLower()}.\r\n\r\nError message:\r\n" + e.Error.Message, this);
        }

        private void ctlFileBrowser_ItemDoubleClick(object sender, ObjectEventArgs e)
        {
            // Workflow results are refused here and in btnContinue_Click; a double click otherwise
            // goes straight to the parameter step.
            if (Item is {IsWorkflowResult: true})
            {
                ErrorDisplay.ShowError("Workflow result cannot be retrieved from Catalog.", this);
                return;
            }

            ShowParameters();
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // Only the visibility changes; the parameter editor keeps its loaded values until
            // ShowParameters loads new ones.
            _isParametersStep = false;
            SetAvailabilityOfControls();
        }

        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            if (Item is {IsWorkflowResult: true})
            {
                ErrorDisplay.ShowError("Workflow result cannot be retrieved from Catalog.", this);
                return;
            }

            if (!_isParametersStep)
            {
                if (Item.HasParameters)
                    ShowParameters();
                else
                {
                    // An empty query is loaded so that Retrieve's validation and
                    // GetParameterValues work on an empty set, giving an action with no
                    // parameters.
                    this.ctlParameters.LoadQuery(new ParameterBase[0], null);
                    Retrieve();
                }
            }
        }

        private void btnRetrieve_Click(object sender, RoutedEventArgs e)
        {
            if (_isParametersStep)
                Retrieve();
        }

        private void SetAvailabilityOfControls()
        {
            // Continue is enabled for any selection; the workflow-result check happens only when
            // it is clicked.
            WpfUtil.EnableControls(this.ctlFileBrowser.GetSelectedFile() != null, this.btnContinue);
            WpfUtil.SetVisibility(           !_isParametersStep , this.tbPrompt, this.ctlFileBrowser, this.btnContinue);
            WpfUtil.SetVisibility(            _isParametersStep , this.ctlParameters, this.btnBack, this.btnRetrieve);
        }

        private async void ShowParameters()
        {
            // The step switches before the fetch so the parameter panel and progress indicator are
            // visible while the request is awaited.
            _isParametersStep = true;
            SetAvailabilityOfControls();

            var parameters = new ParameterBase[0]; // Catalog item may exist with no parameters - use 0-length array then

            if (Item.HasParameters)
            {
                var (itemParams, retrieveFailed) = await GetItemParameters(Item.Id);

                // On failure GetItemParameters has already shown the error and returned the dialog
                // to the browse step, so nothing more is done here.
                if (retrieveFailed)
                    return;

                parameters = itemParams;
            }

            this.ctlParameters.LoadQuery(parameters, null);

            SetAvailabilityOfControls();
        }

        /// <summary>
        /// Returns (parameters, false) on success and (null, true) after any exception, hiding the
        /// progress indicator on both paths; on failure it also switches back to the browse step.
        /// </summary>
        protected async Task<Tuple<ParameterBase[], bool>> GetItemParameters(Guid itemId)
        {
            try
            {
                this.ShowProgressIndicatorForParameters();

                using (ConnectionScope.Create())
                {
                    // CancellationToken.None means closing the dialog does not cancel this
                    // request, unlike the catalog browse.
                    var connection = await ConnectionManager.Get().GetOrOpenConnectionAsync(ServerContext.GetCatalogServerAddress(), CancellationToken.None);
                    var result = await connection.ApiClient.CatalogGetEntityParametersAsync(connection.ApiSession, ServerContext.GetConfiguration().SelectedSpaceName, itemId, CancellationToken.None);
                    if (result.IsOk)
                    {
                        this.HideProgressIndicator();
                        return new Tuple<ParameterBase[], bool>(result.ResultValue, false);
                    }
                    // An error result is rethrown so the catch block handles it the same way as a
                    // connection failure.
                    if (result.IsError)
                        throw result.ErrorValue;
                }

                return null;
            }
            catch (Exception ex)
            {
                this.HideProgressIndicator();
                _isParametersStep = false;
                SetAvailabilityOfControls();
                ErrorDisplay.ShowError(ex.Message, this);
                return new Tuple<ParameterBase[], bool>(null, true);
            }
        }

        private void Retrieve()
        {
            // If validation fails, the dialog stays open on the parameter step and no Action is
            // built.
            if (!ctlParameters.ValidateParameters(null))
                return;

            Action = new RetrieveCatalogItemAction
            {
                ItemPath = new TypifiedText(Item.FullPath, TypifiedTextType.Text),
                ItemType = RetrieveCatalogItemAction.ItemTypeFromItem(Item),
                IsEdited = true
            };
            // Each entry's Key becomes the parameter name and its value is stored as plain text.
            foreach (var chosenParam in ctlParameters.GetParameterValues())
                Action.Parameters.Add(new CatalogParameter(chosenParam.Key, new TypifiedText(chosenParam.Value, TypifiedTextType.Text)));

            // Setting DialogResult closes the modal window and makes ShowDialog return true, which
            // is what ShowRetrieveCatalogItemDialog checks.
            this.DialogResult = true;
        }

        public void ShowProgressIndicatorForParameters()  => ctlProgress.StartProgress("Retrieving parameters...", 50, null);
        public void HideProgressIndicator()
        {
            ctlProgress.StopProgress(true);
            // Re-applies control visibility after the progress indicator stops.
            SetAvailabilityOfControls();
        }
        public void CancelProgressIndicator()             => ctlProgress.CancelProgress();

        private void ReadSettings() => this.ReadWindowLocationAndSize(Global.Configuration.CatalogConfiguration.GetWindowSettings());
        private void SaveSettings() => this.SaveWindowLocationAndSize(Global.Configuration.CatalogConfiguration.GetWindowSettings());

        #region Interface

        public static RetrieveCatalogItemAction ShowRetrieveCatalogItemDialog(Window owner = null)
        {
            var dlg = new RetrieveCatalogItemDialog {Owner = owner};
            var result = dlg.ShowDialog();
            // ShowDialog returns bool?, so a cancelled or closed dialog (false or null) yields a
            // null action.
            return result == true ? dlg.Action : null;
        }
        #endregion
    }
}
