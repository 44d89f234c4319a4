/*
 * User control that validates an import action, shows a text preview of its request, and on demand
 * sends the request and fills a result grid with what comes back. It keeps two cancellation
 * sources: one for the request-text preview and one for the data preview. CancelPending cancels
 * both, while the data preview can also be cancelled on its own. Only PreviewWebApiAsync creates
 * Previewer, so it must finish with valid settings before ShowAdvanceSettingsAsync does more than
 * reset the grid. Both async methods are async void and catch their exceptions to report them in
 * the UI.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.WebRequests;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.FSharp.Core;

namespace Editors
{
    /// <summary>
    /// Interaction logic for ImportWebApiPanel.xaml
    /// </summary>
    internal sealed partial class WebApiImportControl : UserControl
    {
        private ImportWebApiPreviewer Previewer;
        private ImportWebApiAction ActionInProgress;

        private CancellationTokenSource CancellationTokenRequestRawUrlResult;
        private CancellationTokenSource CancellationTokenRequestPreview;

        public WebApiImportControl()
        {
            InitializeComponent();
        }

        private void btnAdvanceSettings_Click(object sender, RoutedEventArgs e)
            => this.ShowAdvanceSettingsAsync();

        public async void PreviewWebApiAsync(
            WebLocationDataConnector connectorForPreview,
            Project previewerSource,
            ImportWebApiAction action)
        {
            // Each call owns its own source, held locally so the cancellation handler can check
            // whether a later call has replaced it in the field.
            var requestSource = new CancellationTokenSource();
            try
            {
                // Any earlier request-text preview and data preview are cancelled before this
                // call's source takes over the field.
                this.CancelPending();

                // Previewer is cleared first, so a run that fails validation leaves no previewer
                // for ShowAdvanceSettingsAsync to use.
                this.Previewer = null;
                this.ActionInProgress = action;
                this.CancellationTokenRequestRawUrlResult = requestSource;

                var err = new ErrorCollection();
                // The method's return value is discarded; success is read later from
                // err.IsSuccess.
                _ = this.ActionInProgress.ValidateProperties(err);

                // An extra error is added when the action has no web location, no connector is
                // supplied for preview, and the action's connector definition is not empty.
                if (this.ActionInProgress.WebLocationDefinition.Type == WebLocationType.NoWebLocation &&
                    connectorForPreview == null &&
                    this.ActionInProgress.DataConnectorDefinition.IsEmpty == false)
                {
                    err.Add(new Error(ImportWebApiPanelResources.TheCsvPanelHasAForeachtrimmedconnectornameSelectedButNoWebLocationHasBeenSelectedInTheOriginalActionOrSelect));
                }

                if (err.IsSuccess == false)
                {
                    this.PreviewText.Text = err.ConcatMessages(ImportWebApiPanelResources.InvalidSettings + "  ");
                }
                else
                {
                    // The connector is passed to the previewer as an FSharpOption through a cast.
                    this.Previewer = new ImportWebApiPreviewer(this.ActionInProgress, (FSharpOption<WebLocationDataConnector>)connectorForPreview, previewerSource);
                    this.PreviewText.Text = await this.Previewer.PreviewRequestAsync(this.CancellationTokenRequestRawUrlResult.Token);
                }

                // The results panel is enabled only when validation passed.
                WpfUtil.EnableControls(err.IsSuccess, this.ResultsPanel);
            }
            catch (OperationCanceledException)
            {
                // A call superseded by a newer one finds the field already holding the newer
                // source, so it leaves the preview text to that newer call; only cancellation of
                // the current request clears the text.
                if (this.CancellationTokenRequestRawUrlResult == requestSource)
                {
                    this.PreviewText.Clear();
                }
            }
            catch (Exception ex)
            {
                // Any other failure during validation or preview shows its message in place of the
                // preview text.
                this.PreviewText.Text = ex.Message;
            }
        }

        public void Reset()
        {
            // Reset cancels both kinds of request and forgets the action.
            this.CancelPending();
            this.ActionInProgress = null;
            this.PreviewText.Clear();
            this.ResultGrid.ToggleReset();
        }

        public void CancelPending()
        {
            this.CancellationTokenRequestRawUrlResult?.Cancel();
            this.CancellationTokenRequestPreview?.Cancel();
        }

        private void btnCancelActiveWebRequestsOnly_Click(object sender, RoutedEventArgs e)
        => this.CancelActiveWebRequestsOnly();

        /// <summary>
        /// Only the data preview is cancelled; a running request-text preview is left to complete.
        /// </summary>
        private void CancelActiveWebRequestsOnly()
        => this.CancellationTokenRequestPreview?.Cancel();

        private async void ShowAdvanceSettingsAsync()
        {
            try
            {
                // Any data preview still in flight is cancelled before a new one starts.
                this.CancelActiveWebRequestsOnly();

                if (this.Previewer == null)
                {
                    // With no previewer yet, the grid is reset and the method returns before the
                    // final visibility changes below.
                    this.ResultGrid.ToggleReset();
                    return;
                }

                // A token source cannot be reused once cancelled, and CancelActiveWebRequestsOnly
                // above may just have cancelled the previous one.
                this.CancellationTokenRequestPreview = new CancellationTokenSource(); // re-create after possible cancel earlier

                WpfUtil.SetVisibility(false, this.ResultsPanel);
                WpfUtil.SetVisibility(true, this.LoadingPanel);

                // first run the "Setting test..." msg for 50ms to give the UI a chance to properly render first
                await Task.Delay(50, this.CancellationTokenRequestPreview.Token);

                // Task.Delay already throws when cancelled during the wait; this check also covers
                // a cancel that arrives between the delay finishing and this line.
                if (this.CancellationTokenRequestPreview.Token.IsCancellationRequested == false)
                {
                    // then swap msg panel
                    WpfUtil.SetVisibility(true, this.HostPanel);
                    WpfUtil.SetVisibility(false, this.ResultGrid);
                }

                var ds = await this.Previewer.SendRequestForPreviewAsync(this.CancellationTokenRequestPreview.Token);

                //bind to grid
                this.ResultGrid.GridPopulate(ds);
            }
            catch (OperationCanceledException)
            {
                // Cancellation resets the grid with no error text, while other failures also set
                // the error label.
                this.ResultGrid.ToggleReset();
            }
            catch (Exception ex)
            {
                this.ResultGrid.ToggleReset();
                this.ResultGrid.SetLblErrorText(ex.Message);
            }

            // This runs after success or after any caught exception, so the loading panel is
            // always hidden and the grid shown once a request has been attempted.
            WpfUtil.SetVisibility(false, this.HostPanel, this.LoadingPanel);
            WpfUtil.SetVisibility(true, this.ResultGrid, this.ResultsPanel);
        }
    }
}
