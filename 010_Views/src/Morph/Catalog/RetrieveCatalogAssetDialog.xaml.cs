/*
 * Shows a two-step modal dialog for picking a catalog asset and filling in its parameters, and
 * returns the choice as an AssetAction. _isParametersStep decides which step is visible, and
 * SetAvailabilityOfControls swaps the browse controls and the parameter controls to match it. The
 * selected asset is read again from the file browser each time it is used. Continue and
 * double-click lead to ShowParameters, which loads the parameters from the server through
 * GetAssetParameters. Retrieve then validates the editors, builds Action and sets DialogResult.
 * ShowRetrieveCatalogAssetDialog returns Action only when that result is true.
 */
using Morph.Actions;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Logging;
using Morph.DataDrivers.MorphServer;
using Morph.Global.Configuration;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Views;
using static Morph.Wpf.Common.Utils.WpfUtil;

namespace Morph.Catalog
{
    /// <summary>
    /// Dialog used to retrieve an asset from the catalog
    /// </summary>
    internal partial class RetrieveCatalogAssetDialog : DialogWindowBase
    {
        /// <summary>
        /// Cancelled in OnClosing so that a browse still loading stops when the window closes. It
        /// is replaced on each StartBrowsing.
        /// </summary>
        private CancellationTokenSource _ctsFileBrowser;
        /// <summary>
        /// When false the file browser step is shown. When true the parameter editors are shown.
        /// </summary>
        private bool _isParametersStep;

        public CatalogFileBrowser FileBrowser { get; private set; }
        public AssetAction Action { get; private set; }

        protected override bool HasMaximizeButton => true;
        /// <summary>
        /// Computed on every access from the browser's current selection. It is null when nothing
        /// is selected or when the selected file's Tag is not a CatalogItem.
        /// </summary>
        private CatalogItem Asset => ctlFileBrowser?.GetSelectedFile()?.Tag as CatalogItem;


        public RetrieveCatalogAssetDialog()
        {
            InitializeComponent();
            // Restores the saved location and size before the window is shown.
            ReadSettings();
        }

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            ctlFileBrowser.SetFolderIconKey(ResourceStrings.GetString(548617762));
            ctlFileBrowser.SetFileIconKey(ResourceStrings.GetString(548657239));
            StartBrowsing();
            SetAvailabilityOfControls();
        }

        /// <summary>
        /// Allow maximizing so that the user can see more assets
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // SizeToContent is set to Manual so the window keeps its restored or user-set size
            // instead of fitting itself to its content.
            ResizeMode = ResizeMode.CanResizeWithGrip;
            SizeToContent = SizeToContent.Manual;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            _ctsFileBrowser?.Cancel();
            // Settings are saved here rather than on close, so the size and position are stored
            // even when the dialog is closed with the window's close button.
            SaveSettings();
            base.OnClosing(e);
        }
        
        private async void StartBrowsing()
        {
            _ctsFileBrowser = new CancellationTokenSource();
            FileBrowser = new CatalogFileBrowser(true, this);
            // The filter passed below limits results to the result types that AssetActionControl
            // allows.
            FileBrowser.SetComputedOnly(false);
            FileBrowser.SetResultTypeFilter(IsResultTypeAllowed);

            ctlFileBrowser.Focus();
            ctlFileBrowser.SetCancellationToken(_ctsFileBrowser.Token);
            await ctlFileBrowser.AttachBrowserAsync(FileBrowser);
        }

        /// <summary>
        /// Internal and static so it can be passed as the browser's result type filter without an
        /// instance.
        /// </summary>
        internal static bool IsResultTypeAllowed(CatalogResultType resultType)
        {
            return AssetActionControl.AllowedResultTypes.Contains(resultType);
        }

        private void ctlFileBrowser_SelectionChanged(object sender, EventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void ctlFileBrowser_OperationException(object sender, ExceptionEventArgs2 e)
        {
            Loggers.App.Error(e.GetException(), e.GetDetails() ?? string.Empty);
            // Builds the message as "browse ", then the lowercased details (empty when none), then
            // a resource string, then the exception text.
            MessageDialogs.ShowError("browse " + (e.GetDetails() ?? string.Empty).ToLower() + ResourceStrings.GetString(548545176) + e.GetException().Message, this);
        }

        private void ctlFileBrowser_ItemDoubleClick(object sender, CSContracts.ObjectEventArgs e)
        {
            // Workflow results are rejected before any switch to the parameters step.
            if (Asset != null && Asset.IsWorkflowResult)
            {
                MessageDialogs.ShowError("Workflows cannot be retrieved and have no parameters", this);
                return;
            }

            ShowParameters();
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            _isParametersStep = false;
            SetAvailabilityOfControls();
        }

        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            // The same workflow check as on double-click, because both paths lead to the
            // parameters step.
            if (Asset != null && Asset.IsWorkflowResult)
            {
                MessageDialogs.ShowError("Workflows cannot be retrieved and have no parameters", this);
                return;
            }

            // Continue only acts from the browse step. The button is hidden once the parameters
            // step is shown.
            if (!_isParametersStep)
            {
                if (Asset.HasParameters)
                {
                    ShowParameters();
                }
                else
                {
                    // Assets without parameters skip the parameters step; the panel is emptied
                    // first, so no parameters left from an asset shown earlier are validated or
                    // retrieved.
                    ctlParameters.Load(Array.Empty<ParameterBase>(), null, true);
                    Retrieve();
                }
            }
        }

        private void btnRetrieve_Click(object sender, RoutedEventArgs e)
        {
            // This guard ignores the click unless the parameter editors are showing, so Retrieve
            // never runs against a panel that has not been loaded.
            if (_isParametersStep)
            {
                Retrieve();
            }
        }

        private void SetAvailabilityOfControls()
        {
            // Continue stays disabled until a file is selected.
            EnableControls(ctlFileBrowser.GetSelectedFile() != null, btnContinue);

            SetVisibility(!_isParametersStep, tbPrompt, ctlFileBrowser, btnContinue);
            SetVisibility(_isParametersStep, ctlParameters, btnBack, btnRetrieve);
        }

        private async void ShowParameters()
        {
            // The step is switched before the server call so the parameter view appears at once.
            // If the call fails, GetAssetParameters switches back.
            _isParametersStep = true;
            SetAvailabilityOfControls();

            var assetParameters = Array.Empty<ParameterBase>();
            if (Asset.HasParameters)
            {
                var parametersTask = GetAssetParameters(Asset.Id);
                // ConfigureAwait(true) resumes on the UI thread, which the later
                // ctlParameters.Load and control updates need.
                var result = await parametersTask.ConfigureAwait(true);
                var error = result.Item2;
                if (error)
                {
                    // On error the step was already reset and a message shown, so nothing is
                    // loaded.
                    return;
                }
                assetParameters = result.Item1;
            }

            // An asset without parameters loads an empty array, so no editors are left over from
            // an earlier asset.
            ctlParameters.Load(assetParameters, null, true);
            SetAvailabilityOfControls();
        }

        /// <summary>
        /// Returns a pair: the parameters and an error flag. On success the flag is false. On a
        /// caught failure the parameters are null and the flag is true.
        /// </summary>
        protected async Task<Tuple<ParameterBase[], bool>> GetAssetParameters(Guid assetId)
        {
            try
            {
                ShowProgressIndicatorForParameters();

                using (BusyCursorScope.Begin())
                {
                    var serverConnection = await ServerConnections.GetConnectionProvider()
                        .GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), CancellationToken.None);
                    var response = await serverConnection
                        .ApiClient
                        .CatalogGetEntityParametersAsync(
                            serverConnection.ApiSession,
                            ServerLinkManager.GetSelectedServerLink().SelectedSpaceName,
                            assetId,
                            CancellationToken.None,
                            false);
                    switch (response)
                    {
                        // A successful response hides the progress indicator and returns its
                        // parameter array.
                        case { IsOk: true }:
                            HideProgressIndicator();
                            return new Tuple<ParameterBase[], bool>(response.ResultValue, false);
                        case { IsError: true } errorResult:
                            // An error response is rethrown so that the catch below handles it the
                            // same way as a connection failure.
                            throw errorResult.ErrorValue;
                        default:
                            break;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                HideProgressIndicator();
                // Resets the dialog to the browse step and shows the exception message.
                _isParametersStep = false;
                SetAvailabilityOfControls();
                MessageDialogs.ShowError(ex.Message, this);
                return new Tuple<ParameterBase[], bool>(null, true);
            }
        }

        private void Retrieve()
        {
            // Nothing is retrieved while any editor is invalid. The dialog stays open so the user
            // can correct the value.
            if (!ctlParameters.ValidateEditors(null))
            {
                return;
            }

            Action = new AssetAction()
            {
                AssetId = Asset.Id,
                AssetName = Asset.Name,
                AssetPath = Asset.FullPath,
                AssetDescription = Asset.Description,
                AssetIconName = Asset.IconName,
                AssetResultType = Asset.ResultType,
                IsEdited = true
            };

            var parameters = ctlParameters.GetParameterValues();
            foreach (var parameter in parameters)
            {
                // Copies each parameter's name and value from the editors into the action.
                Action.AssetParameters.Add(new AssetParameter()
                {
                    Name = parameter.Key,
                    Value = parameter.Value
                });
            }

            // Setting DialogResult closes the modal dialog. ShowDialog then returns true, and the
            // caller reads Action.
            DialogResult = true;
        }

        public void ShowProgressIndicatorForParameters()
        {
            // Passes 50 as the delay argument to ShowAfterDelay.
            ctlProgress.ShowAfterDelay(ResourceStrings.GetString(548653044), 50, null, null);
        }

        public void HideProgressIndicator()
        {
            ctlProgress.Hide(true);
            // Also refreshes which controls are enabled and visible.
            SetAvailabilityOfControls();
        }

        public void CancelProgressIndicator()
        {
            ctlProgress.CancelPending();
        }

        // Short form retrieve
        public static AssetAction ShowRetrieveCatalogAssetDialog(Window owner = null)
        {
            var dlg = new RetrieveCatalogAssetDialog { Owner = owner };
            var result = dlg.ShowDialog();
            // Action is returned only on a true result. A cancelled or closed dialog gives null.
            if (result != null && result.Value == true)
            {
                return dlg.Action;
            }
            return null;
        }

        private void ReadSettings()
        {
            ConfigurationUtil.ReadWindowLocationAndSize(this, CatalogConfiguration.LocationAndSize);
        }

        private void SaveSettings()
        {
            ConfigurationUtil.SaveWindowLocationAndSize(this, CatalogConfiguration.LocationAndSize);
        }
    }
}
