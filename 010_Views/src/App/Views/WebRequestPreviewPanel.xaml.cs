using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.DataDrivers.WebRequests;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;

namespace App.Views
{
    #region Class WebRequestPreviewPanel
    /// <summary>
    ///     A custom control that shows the request built from a web request action, and lets the user
    ///     test send the request. The resultant response is then presented to the user for a visual glance.
    /// </summary>
    internal sealed partial class WebRequestPreviewPanel : UserControl
    {
        #region Private Fields
        private WebRequestPreviewerBase _webPreviewer;
        private ActionBase _currentAction;               // The action whose previewer we are presenting.
        private CancellationTokenSource _innerCancellation;    // So we can stop building the preview.
        private CancellationTokenSource _viewCancellation;     // So we can cancel the sent request.
        #endregion

        #region Constructor
        public WebRequestPreviewPanel()
        {
            InitializeComponent();
        }
        #endregion
        
        #region Control Interface
        /// <summary>
        /// Cancels any preview build or test send still running, then rebuilds the previewer for
        /// the given action. If validation fails, _webPreviewer stays null. The send button is then
        /// disabled, and a send returns early with an empty response. Actions of any other type add
        /// no errors, so the preview shows an empty string.
        /// </summary>
        public async void StartPreview(WebLocationDataConnector connector, Project project, ActionBase action)
        {
            var innerCancellation = new CancellationTokenSource();
            try
            {
                CancelAll();

                // Reset before validation so that a failed validation cannot leave the previous
                // action's previewer reachable from the test button.
                _webPreviewer = null;
                _currentAction = action;

                var requestSent = string.Empty;
                var errors = new ErrorCollection();
                _innerCancellation = innerCancellation;

                // Create the web request from the values.
                if (_currentAction is WebRequestAction webRequest)
                {
                    webRequest.ValidateProperties(errors, evaluateVariables: true);

                    // A URL location whose definition names a data connector is reported as an
                    // error when no connector instance is passed in. No previewer is built in that
                    // case.
                    if (webRequest.WebLocationDefinition.Type == WebLocationType.Url &&
                        connector == null &&
                        !webRequest.DataConnectorDefinition.IsEmpty)
                    {
                        errors.Add(new Error(Localize("DataConnectorMustBeGiven")));
                    }

                    if (errors.IsSuccess)
                    {
                        _webPreviewer = new WebRequestPreviewer(
                            webRequest,
                            connector,
                            project);

                        // Awaited with the inner token, so a later StartPreview, ClearPreview or
                        // CancelAll ends this build with OperationCanceledException, which clears
                        // the preview text unless a later StartPreview has already replaced it.
                        requestSent = await _webPreviewer.PreviewRequestAsync(_innerCancellation.Token);
                    }
                }
                else if (_currentAction is IterateWebRequestAction iterateWebRequest)
                {
                    iterateWebRequest.ValidateProperties(errors, evaluateVariables: true);

                    if (iterateWebRequest.WebLocationDefinition.Type == WebLocationType.Url &&
                        connector == null &&
                        !iterateWebRequest.DataConnectorDefinition.IsEmpty)
                    {
                        errors.Add(new Error(Localize("DataConnectorMustBeGiven")));
                    }

                    if (errors.IsSuccess)
                    {
                        _webPreviewer = new IterateWebRequestPreviewer(
                            iterateWebRequest,
                            connector,
                            project);

                        requestSent = await _webPreviewer.PreviewRequestAsync(_innerCancellation.Token);
                    }
                }


                // Display result;
                if (errors.IsSuccess)
                {
                    this.previewTextBox.Text = requestSent;
                }
                else
                {
                    // Messages are separated by one blank line.
                    this.previewTextBox.Text = errors.ConcatMessages(Environment.NewLine + Environment.NewLine);
                }

                WpfUtil.EnableControls(errors.IsSuccess, previewIndicator);
                if (errors.IsSuccess)
                {
                    this.responseTextBox.Text = Localize("ClickTestButtonMessage");
                }
                else
                {
                    this.responseTextBox.Text = string.Empty;
                }
            }
            catch (OperationCanceledException) { if (_innerCancellation == innerCancellation) this.previewTextBox.Text = string.Empty; }
            catch (Exception exc) { this.previewTextBox.Text = exc.Message; }
        }

        public void ClearPreview()
        {
            CancelAll();

            _webPreviewer = null;
            _currentAction = null;
            this.previewTextBox.Clear();
            this.responseTextBox.Clear();
        }

        /// <summary>
        /// The sources are cancelled but kept, not disposed. Calling this again is harmless because
        /// Cancel on an already cancelled source does nothing.
        /// </summary>
        public void CancelAll()
        {
            _innerCancellation?.Cancel();
            _viewCancellation?.Cancel();
        }

        private bool IsResponseWrapped()
        {
            return responseTextBox.TextWrapping == TextWrapping.Wrap;
        }

        /// <summary>
        ///     Sets how all responses are to be wrapped or not.
        /// </summary>
        /// <param name="wrapIt">True to wrap the text, false otherwise.</param>
        private void WrapResponseText(bool wrapIt)
        {
            if (wrapIt)
            {
                responseTextBox.TextWrapping = TextWrapping.Wrap;
                // With a horizontal scroll bar enabled, the text box measures its content at
                // unbounded width, so lines would never wrap.
                responseTextBox.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            }
            else
            {
                responseTextBox.TextWrapping = TextWrapping.NoWrap;
                responseTextBox.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            }
        }

        private void CancelRequest()
        {
            _viewCancellation?.Cancel();
        }
        #endregion
        
        #region Event Handlers
        private void OnSendRequest(object sender, RoutedEventArgs e)
        {
            OnSendRequestAsync();
        }
        
        private void OnCancelRequest(object sender, RoutedEventArgs e)
        {
            CancelRequest();
        }

        private void OnWrapResponseClicked(object sender, RoutedEventArgs e)
        {
            WrapResponseText(wrapTextCheckBox.IsChecked.Value);
        }

        private async void OnSendRequestAsync()
        {
            // Cancels only an earlier send, so a preview still being built is left to finish.
            CancelRequest();

            // Can be null in the case where we have not provided all of the required values to
            // have a valid web request.
            if (_webPreviewer == null)
            {
                this.responseTextBox.Text = string.Empty;
                return;
            }

            // A new source for each send, since the previous one is already cancelled.
            _viewCancellation = new CancellationTokenSource();

            var response = string.Empty;

            try
            {
                // Change to waiting mode.
                WpfUtil.SetVisibility(false, previewIndicator);
                WpfUtil.SetVisibility(true, loadingIndicator);

                // Now send the request, but wait for a short bit before showing the wait bar.
                await Task.Delay(50, _viewCancellation.Token);

                // Cancellation can land after the delay has finished but before this continuation
                // runs.
                if (!_viewCancellation.Token.IsCancellationRequested)
                {
                    WpfUtil.SetVisibility(true, responseHost);
                    WpfUtil.SetVisibility(false, responseTextBox);
                }

                if (_currentAction is WebRequestAction)
                {
                    response = await _webPreviewer.SendRequestForPreviewAsync(_viewCancellation.Token);
                }
                else if (_currentAction is IterateWebRequestAction)
                {
                    response = await _webPreviewer.SendRequestForPreviewAsync(_viewCancellation.Token);
                }

                this.responseTextBox.Text = response;
            }
            catch (OperationCanceledException) { this.responseTextBox.Text = string.Empty; }
            catch (Exception exc) { this.responseTextBox.Text = exc.Message; }

            // Reached after success and after every caught exception, so the send button and
            // response box are always restored.
            WpfUtil.SetVisibility(false, responseHost, loadingIndicator);
            WpfUtil.SetVisibility(true, responseTextBox, previewIndicator);
        }
        #endregion

        #region Helper Methods
        /// <summary>
        ///     Performs localizing on the given string, and returns the localized value.
        /// </summary>
        protected string Localize(string key)
        {
            // A missing key yields an empty string rather than null, so text assigned from it is
            // never null.
            return Localizer.Localize(this, key) ?? string.Empty;
        }
        #endregion
    }
    #endregion
}
