namespace Editors
{
    using Morph.CSContracts;
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.DataConnectors;
    using Morph.CSContracts.Errors;
    using Morph.CSContracts.Localization;
    using Morph.CSContracts.Util;
    using Morph.DataDrivers.WebRequests;
    using Microsoft.FSharp.Core;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using ActionButton = Views.ActionButton;
    using BusyIndicator = App.Controls.BusyIndicator;

    /// <summary>
    /// Control for generating web request preview
    /// </summary>
    internal sealed class WebRequestPreviewView : UserControl, IComponentConnector
    {
        /// <summary>
        /// Request-previewer instance.
        /// </summary>
        private WebRequestPreviewerBase<string> previewer;

        /// <summary>
        /// Action-instance.
        /// </summary>
        private ActionBase action;

        /// <summary>
        /// cancellation-token source for the preview-task
        /// </summary>
        private CancellationTokenSource previewTokenSource;

        /// <summary>
        /// cancellation-token source for the busy-indicator-task
        /// </summary>
        private CancellationTokenSource requestTokenSource;

        internal ActionButton ToolbarPanel;

        internal ActionButton LoadingPanel;

        internal AsyncRunCheckBox WrapOption;

        internal TextBox MessageTextBox;

        internal GridSplitter ColumnSplitter;

        internal TextBox ResultTextBox;

        internal BusyIndicator ResultView;

        private bool contentLoaded;

        public WebRequestPreviewView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Generate web request
        /// </summary>
        private void dje_zXENMSWD384G7WTA_ejd(object sender, RoutedEventArgs args)
        {
            SendRequest();
        }

        /// <summary>
        /// Cancel preview generation
        /// </summary>
        private void dje_z6APGXXH5RRQKM42_ejd(object sender, RoutedEventArgs args)
        {
            CancelRequest();
        }

        /// <summary>
        /// Check event handler
        /// </summary>
        private void dje_zAFHJ23EPTPACQP2VUARE3_ejd(object sender, RoutedEventArgs args)
        {
            SetWrapping(this.WrapOption.IsChecked.Value);
        }

        /// <summary>
        /// Build web request preview for given action.
        /// </summary>
        /// <param name="connector">Web location data connector.</param>
        /// <param name="project">Project.</param>
        /// <param name="previewAction">Action to be inspected.</param>
        public async void RunPreview(WebLocationDataConnector connector, Project project, ActionBase previewAction)
        {
            var tokenSource = new CancellationTokenSource();
            try
            {
                this.CancelPending();
                this.previewer = null;
                this.action = previewAction;

                string preview = string.Empty;
                var errors = new ErrorCollection();
                this.previewTokenSource = tokenSource;

                if (this.action is WebRequestAction)
                {
                    var webRequestAction = ((WebRequestAction)this.action);
                    webRequestAction.ValidateProperties(errors, true);

                    if (webRequestAction.WebLocationDefinition.Type == WebLocationType.ExternalLocation && connector == null && !webRequestAction.DataConnectorDefinition.IsEmpty)
                    {
                        errors.Add(new Error(this.Localize(StringTable.bgw(1647288127))));
                    }

                    if (errors.IsSuccess)
                    {
                        var requestPreviewer = new WebRequestPreviewer(webRequestAction, (FSharpOption<WebLocationDataConnector>)connector, project);
                        this.previewer = requestPreviewer;
                        preview = await requestPreviewer.PreviewRequestAsync(this.previewTokenSource.Token);
                    }
                }
                else if (this.action is IterateWebRequestAction)
                {
                    var iterateAction = ((IterateWebRequestAction)this.action);
                    iterateAction.ValidateProperties(errors, true);

                    if (iterateAction.WebLocationDefinition.Type == WebLocationType.ExternalLocation && connector == null && !iterateAction.DataConnectorDefinition.IsEmpty)
                    {
                        errors.Add(new Error(this.Localize(StringTable.bgw(1647288127))));
                    }

                    if (errors.IsSuccess)
                    {
                        var requestPreviewer = new IterateWebRequestPreviewer(iterateAction, (FSharpOption<WebLocationDataConnector>)connector, project);
                        this.previewer = requestPreviewer;
                        preview = await requestPreviewer.PreviewRequestAsync(this.previewTokenSource.Token);
                    }
                }

                if (errors.IsSuccess)
                {
                    this.MessageTextBox.Text = preview;
                }
                else
                {
                    this.MessageTextBox.Text = errors.ConcatMessages(StringTable.bgw(1647310036));
                }

                WpfUtil.EnableControls(errors.IsSuccess, this.ToolbarPanel);

                if (errors.IsSuccess)
                {
                    this.ResultTextBox.Text = this.Localize(StringTable.bgw(1647269297));
                }
                else
                {
                    this.ResultTextBox.Text = string.Empty;
                }

                errors = null;
            }
            catch (OperationCanceledException)
            {
                if (this.previewTokenSource == tokenSource)
                {
                    this.MessageTextBox.Text = string.Empty;
                }
            }
            catch (Exception ex)
            {
                this.MessageTextBox.Text = ex.Message;
            }
        }

        /// <summary>
        /// Cancel previews and clear the output.
        /// </summary>
        public void Reset()
        {
            this.CancelPending();
            this.previewer = null;
            this.action = null;

            this.MessageTextBox.Clear();
            this.ResultTextBox.Clear();
        }

        /// <summary>
        /// Cancel previews.
        /// </summary>
        public void CancelPending()
        {
            this.previewTokenSource?.Cancel();
            this.requestTokenSource?.Cancel();
        }

        /// <summary>
        /// Set behavior of the response-preview.
        /// </summary>
        /// <param name="wrap">True to wrap text, else false to enable horizontal scrolling.</param>
        private void SetWrapping(bool wrap)
        {
            this.ResultTextBox.TextWrapping = wrap ? TextWrapping.Wrap : TextWrapping.NoWrap;
            this.ResultTextBox.HorizontalScrollBarVisibility = wrap ? ScrollBarVisibility.Disabled : ScrollBarVisibility.Auto;
        }

        /// <summary>
        /// Cancel request-preview.
        /// </summary>
        private void CancelRequest()
        {
            this.requestTokenSource?.Cancel();
        }

        /// <summary>
        /// Build web request for preview.
        /// </summary>
        private async void SendRequest()
        {
            try
            {
                this.CancelPending();

                if (this.previewer == null)
                {
                    this.ResultTextBox.Text = string.Empty;
                    return;
                }

                this.requestTokenSource = new CancellationTokenSource();

                string response = string.Empty;
                WpfUtil.SetVisibility(false, this.ToolbarPanel);
                WpfUtil.SetVisibility(true, this.LoadingPanel);

                await Task.Delay(50, this.requestTokenSource.Token);

                if (!this.requestTokenSource.Token.IsCancellationRequested)
                {
                    WpfUtil.SetVisibility(true, this.ResultView);
                    WpfUtil.SetVisibility(false, this.ResultTextBox);
                }

                if (this.action is WebRequestAction)
                {
                    response = await this.previewer.SendRequestForPreviewAsync(this.requestTokenSource.Token);
                }
                else if (this.action is IterateWebRequestAction)
                {
                    response = await this.previewer.SendRequestForPreviewAsync(this.requestTokenSource.Token);
                }

                this.ResultTextBox.Text = response;
                response = null;
            }
            catch (OperationCanceledException)
            {
                this.ResultTextBox.Text = string.Empty;
            }
            catch (Exception ex)
            {
                this.ResultTextBox.Text = ex.Message;
            }

            WpfUtil.SetVisibility(false, this.ResultView, this.LoadingPanel);
            WpfUtil.SetVisibility(true, this.ResultTextBox, this.ToolbarPanel);
        }

        /// <summary>
        /// Return the localized string version of a string
        /// </summary>
        private string Localize(string key)
        {
            return Localizer.Localize(this, key);
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [DebuggerNonUserCode()]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            Uri resourceLocator = new Uri(StringTable.bgw(1647269365), UriKind.Relative);

            Application.LoadComponent(this, resourceLocator);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode()]
        internal Delegate CreateEventDelegate(Type delegateType, string handler)
        {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode()]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.ToolbarPanel = ((ActionButton)(target));
                    return;
                case 2:
                    this.LoadingPanel = ((ActionButton)(target));
                    return;
                case 3:
                    this.WrapOption = ((AsyncRunCheckBox)(target));
                    return;
                case 4:
                    this.MessageTextBox = ((TextBox)(target));
                    return;
                case 5:
                    this.ColumnSplitter = ((GridSplitter)(target));
                    return;
                case 6:
                    this.ResultTextBox = ((TextBox)(target));
                    return;
                case 7:
                    this.ResultView = ((BusyIndicator)(target));
                    return;
            }
            this.contentLoaded = true;
        }
    }
}
