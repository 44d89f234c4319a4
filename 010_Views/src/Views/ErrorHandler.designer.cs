namespace Views {
    using System;
    using Morph.Wpf.Common.Utils;
    
    
    /// <summary>
    /// ErrorHandler
    /// </summary>
    internal sealed class ErrorHandler : TransferDialogBase, System.Windows.Markup.IComponentConnector {
        
        internal PathDisplay fileViewer;
        
        internal StatusMessageBox shownErrorDetailsViewer;
        
        internal MultilineTextBoxAdorner detailsAdorner;
        
        internal ErrorText errorText;
        
        internal System.Windows.Controls.Button buttonCopy;
        
        internal System.Windows.Controls.Button buttonClose;
        
        internal System.Windows.Controls.Button buttonDetails;
        
        private bool _contentLoaded;
        
        private string _filePath = string.Empty;
        
        /// <summary>
        /// ErrorHandler Constructor
        /// </summary>
        public ErrorHandler() {
            this.InitializeComponent();
            this.errorText.InitializeLayout(default(System.Windows.Thickness?), false);
        }
        
        /// <summary>
        /// Gets the file path.
        /// </summary>
        public string GetCurrentValue() {
            return _filePath;
        }
        
        /// <summary>
        /// Sets the file path.
        /// </summary>
        public void SetCurrentValue(string value) {
            _filePath = value;
        }
        
        protected override void OnLoadingData() {
            this.fileViewer.InitializeFileLocationViewer(Location);
            this.shownErrorDetailsViewer.SetHeader(LocalizedText.Get(-1439102732));
            this.shownErrorDetailsViewer.SetShownValue(LocalizedText.Get(-1439101599), GetCurrentValue());
            RefreshVisibility();
        }
        
        protected override void RefreshVisibility() {
            WpfUtil.SetVisibility((!this.IsErrorDetailsShown() && !this.IsErrorTextShown()), this.buttonDetails);
            WpfUtil.SetVisibility((this.IsErrorDetailsShown() && !this.IsErrorTextShown()), this.detailsAdorner);
            WpfUtil.SetVisibility(!this.IsErrorTextShown(), this.fileViewer, this.shownErrorDetailsViewer);
            WpfUtil.SetVisibility(this.IsErrorTextShown(), this.errorText, this.buttonClose);
            this.WireEscapeKey(this.buttonCopy);
        }
        
        protected override void OnTitleChanged(string details) {
            this.errorText.Text = details;
            this.RefreshVisibility();
        }
        
        protected override void OnValueChanged(string name) {
            this.shownErrorDetailsViewer.SetShownValue(name, string.Empty);
        }
        
        private void ShowDetails() {
            this.shownErrorDetailsViewer.SetShownValue(LocalizedText.Get(-1439102391), this.GetCurrentValue());
            this.SetDetailsText(WindowHelper.GetAppInfoSummary(this));
            this.RefreshVisibility();
        }
        
        private void ButtonDetailsClick(object sender, System.Windows.RoutedEventArgs e) {
            this.ShowDetails();
        }
        
        private void ButtonCloseClick(object sender, System.Windows.RoutedEventArgs e) {
            this.HideErrorText();
        }
        
        /// <summary>
        /// Shows an Error Handler dialog.
        /// </summary>
        public static void ShowForLocation(Morph.DataDrivers.FileManager.Locations.ILocation location, string filePath, System.Windows.Window owner) {
            ErrorHandler errorHandler = new ErrorHandler();
            errorHandler.Location = location;
            errorHandler.SetCurrentValue(filePath);
            errorHandler.Owner = owner;
            errorHandler.Show();
        }
        
        /// <summary>
        /// Shows an Error Handler dialog.
        /// </summary>
        public static void ShowForLocation(TransferRequest transferRequest, System.Windows.Window owner) {
            if ((transferRequest != null)) {
                ErrorHandler.ShowForLocation(transferRequest.Location, transferRequest.ErrorFilePath(), owner);
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.12.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Morph;component/UI/ErrorHandler.xaml", System.UriKind.Relative);
            global::System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.12.0")]
        internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.12.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.fileViewer = ((PathDisplay)(target));
            return;
            case 2:
            this.shownErrorDetailsViewer = ((StatusMessageBox)(target));
            return;
            case 3:
            this.detailsAdorner = ((MultilineTextBoxAdorner)(target));
            return;
            case 4:
            this.errorText = ((ErrorText)(target));
            return;
            case 5:
            this.buttonCopy = ((System.Windows.Controls.Button)(target));
            this.buttonCopy.Click += new System.Windows.RoutedEventHandler((sender, e) => this.CopyDetails());
            return;
            case 6:
            this.buttonClose = ((System.Windows.Controls.Button)(target));
            this.buttonClose.Click += new System.Windows.RoutedEventHandler(this.ButtonCloseClick);
            return;
            case 7:
            this.buttonDetails = ((System.Windows.Controls.Button)(target));
            this.buttonDetails.Click += new System.Windows.RoutedEventHandler(this.ButtonDetailsClick);
            return;
            }
            this._contentLoaded = true;
        }
    }
}
