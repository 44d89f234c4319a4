/*
 * Hosts a modal dialog with a shared tab and a local tab of data connectors, each backed by its
 * own panel, and opens a query window for the selected database connector. The static
 * ShowConnectorsDialog creates the dialog, stores the preselected name, path and outcome, shows it
 * modally and then raises a static closed event shared by all instances. The constructor reads the
 * saved window placement, chosen tab and panel settings, and OnClosed writes them back. The
 * preselection is applied only once the window has loaded.
 */
namespace App.Views {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Morph.CSContracts.Configuration;
    using Morph.CSContracts.DataConnectors;
    using Morph.CSContracts.Util;
    
    /// <summary>
    /// Interaction logic for DataConnectorsDialogue.xaml
    /// </summary>
    sealed partial class DataConnectorsDialog : DialogWindowBase {

        /// <summary>
        /// Static, so handlers added through SubscribeDialogClosed hear every dialog's close until
        /// they are removed.
        /// </summary>
        static EventHandler _dialogClosed;
       
        string _preselectedName = string.Empty;
        
        string _preselectedPath = string.Empty;

        /// <summary>
        /// Null means no pending path is applied. True targets the shared tab and false the local
        /// tab.
        /// </summary>
        bool? _pendingOutcome;
    
        public DataConnectorsDialog() {
            InitializeComponent();
            this.Loaded += this.DataConnectorsDialogue_Loaded;
            this.ReadDialogueSettings();
            // Either panel reports completion here, so the Open button's state is recomputed after
            // panel work finishes.
            this.SharedPanel.SetCompletedCallback(this.GeneralActions_Enable);
            this.LocalPanel.SetCompletedCallback(this.GeneralActions_Enable);
            // Removed again in OnClosed, otherwise the application's event would keep calling into
            // this closed dialog.
            AppContext.GetApplication().ClipboardChanged += this.ClipboardChanged;
        }

        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
            // Manual sizing stops the window from resizing to its content, so the user can resize
            // it with the grip.
            this.SizeToContent = SizeToContent.Manual;
        }

        protected override void OnClosed(EventArgs e) {
            this.SharedPanel.UnsubscribeAllEvents();
            // Panel events are dropped and settings are saved before the base close runs. User and
            // application data are flushed only when the shared panel reports changes.
            ConnectorRegistry.Reset();
            AppContext.GetApplication().ClipboardChanged -= this.ClipboardChanged;
            this.WriteDialogueSettings();
            if (this.SharedPanel.GetHasChanges()) { 
                ShutdownHelper.FlushUserAndAppData();
            }
            base.OnClosed(e);
        }
        
        void DataConnectorsDialogue_Loaded(object obj, RoutedEventArgs args) {
            WpfUtil.RemoveWindowMinimizeButton(this);
            this.LocalPanel.LoadConnectors();
            // Runs after construction, so the preselection setters must be called before the
            // dialog is shown, as ShowConnectorsDialog does.
            this.ApplyParameters();
            this.GeneralActions_Enable();
        }

        private void ClipboardChanged(object sender, EventArgs e) {
            this.SharedPanel.RefreshControlStates();
            this.LocalPanel.ReceivePasteFromClipboard();
        }
     
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            this.GeneralActions_Enable();
        }

        /// <summary>
        /// The user has clicked on the Open button.
        /// </summary>
        void OpenDbBtn_Click(object sender, RoutedEventArgs e) {
            if (this.DataConnector == null) {
                return;
            }
            // The dialog closes before the connector is recorded as recent and its query window
            // opens.
            this.Close();                                         
            ConnectorHistory.AddRecent(this.DataConnector.Name, this.IsServerDc);
            QueryWindow.OpenQueryWindow(this.DataConnector.Name, this.IsServerDc, null);
        }

        void HelpButton_Click(object sender, RoutedEventArgs e) {
            AppContext.ShowHelp();
        }
        
        /// <summary>
        /// Work out whether the Open button should be enabled.
        /// </summary>
        void GeneralActions_Enable() {
            // A null selection or a connector that is not a DbDataConnectorBase disables Open.
            this.OpenDbBtn.IsEnabled = this.DataConnector is DbDataConnectorBase;
        }

        /// <summary>
        /// The one selected.  
        /// </summary>              
        DataConnectorBase DataConnector
        {
            get
            {
                if (this.IsServerDc) {
                    return this.SharedPanel.GetSelectedConnector();
                } else {
                    return this.LocalPanel.GetSelectedConnector();
                }
            }
        }

        bool IsServerDc { 
            get { 
                // True only when the shared tab is selected. Any other selection reads from the
                // local panel.
                return this.ConnectorTabs.SelectedItem == this.SharedTab; 
            } 
        }

        void SetMdbAppSelection(bool sharedMDB) { 
            this.ConnectorTabs.SelectedItem = sharedMDB ? this.SharedTab : this.LocalTab; 
        }

        public string GetPreselectedName() { 
            return _preselectedName; 
        }

        public void SetPreselectedName(string value) { 
            _preselectedName = value; 
        }

        public string GetPreselectedPath() { 
            return _preselectedPath; 
        }

        public void SetPreselectedPath(string value) { 
            _preselectedPath = value; 
        }

        public bool? GetPendingOutcome() { 
            return _pendingOutcome; 
        }

        public void SetPendingOutcome(bool? value) { 
            _pendingOutcome = value; 
        }

        /// <summary>
        /// Apply the parameters
        /// </summary>
        void ApplyParameters() {
            bool sharedMDB=true;

            // A preselected name filters both panels, whichever tab ends up selected.
            if (!string.IsNullOrEmpty(this.GetPreselectedName())){
                this.SharedPanel.FilterConnectors(this.GetPreselectedName());
                this.LocalPanel.FilterConnectors(this.GetPreselectedName());
            }

            if (!string.IsNullOrEmpty(this.GetPreselectedPath())) {
                // The path is ignored unless an outcome is given. For example, outcome false with
                // path "p" selects the local tab and passes "p" to the local panel as its pending
                // path.
                if (this.GetPendingOutcome().HasValue){
                    if (this.GetPendingOutcome() == sharedMDB){
                        this.ConnectorTabs.SelectedItem = this.SharedTab;
                        this.SharedPanel.SetPendingPath(this.GetPreselectedPath());
                    } else {
                        this.ConnectorTabs.SelectedItem = this.LocalTab;
                        this.LocalPanel.SetPendingPath(this.GetPreselectedPath());
                    }
                }
            }
        }

        void ReadDialogueSettings() {
            ConfigurationUtil.ReadWindowLocationAndSize(this, AppContext.GetSettings().DataConnectorsDialogLocationAndSize, false);
            this.SetMdbAppSelection(AppContext.GetSettings().ShowSharedDataConnectors);
            this.SharedPanel.LoadSettings();
            this.LocalPanel.LoadSettings(); 
        }

        void WriteDialogueSettings() {
            ConfigurationUtil.SaveWindowLocationAndSize(this, AppContext.GetSettings().DataConnectorsDialogLocationAndSize);
            // Stores the tab that is open at close, which ReadDialogueSettings reselects next
            // time.
            AppContext.GetSettings().ShowSharedDataConnectors = this.IsServerDc;
            this.SharedPanel.SaveSettings();
            this.LocalPanel.SaveSettings();
        }

        public static void ShowConnectorsDialog(Window owner) {
            // Opens with no preselection, so ApplyParameters neither filters nor sets a pending
            // path.
            ShowConnectorsDialog(string.Empty, string.Empty, null, owner);
        }

        public static void ShowConnectorsDialog(string name, string path, bool? outcome, Window owner) {
            DataConnectorsDialog dialog = new DataConnectorsDialog();
            dialog.SetPreselectedName(name);
            dialog.SetPreselectedPath(path);
            dialog.SetPendingOutcome(outcome);
            // Falls back to the main window when no owner is given.
            dialog.Owner = owner == null ? AppContext.GetMainWindow() : owner;
            dialog.ShowDialog();
            // ShowDialog blocks until the dialog closes, so subscribers are notified only after it
            // has closed.
            RaiseDialogClosed(dialog, EventArgs.Empty);
        }

        public static void SubscribeDialogClosed(EventHandler handler) {
            _dialogClosed += handler;
        }

        public static void UnsubscribeDialogClosed(EventHandler handler) {
            _dialogClosed -= handler;
        }

        public static void RaiseDialogClosed(object sender, EventArgs e) {
            var handler = _dialogClosed;
            if (handler != null) {
                handler(sender, e);
            }
        }
    }
}
