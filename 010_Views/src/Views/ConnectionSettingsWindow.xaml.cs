/*
 * A modal dialog that edits a database connector's settings through a hosted connection editor.
 * EditConnection hands over the connector before showing the window. OnLoaded passes the connector
 * to the editor and loads its settings. OK validates the input, applies the settings, and closes
 * the dialog with a true result.
 */
namespace Views {
    using System;
    using Morph.CSContracts.DataConnectors;
    
    internal sealed partial class ConnectionSettingsWindow : LocalizedWindow {
        private Morph.CSContracts.DataConnectors.DbDataConnectorBase connector;
        public ConnectionSettingsWindow() {
            this.InitializeComponent();
            this.Loaded += new System.Windows.RoutedEventHandler(this.OnLoaded);
        }
        public Morph.CSContracts.DataConnectors.DbDataConnectorBase GetConnector() {
            return this.connector;
        }
        public void SetConnector(Morph.CSContracts.DataConnectors.DbDataConnectorBase connector) {
            this.connector = connector;
        }
        protected override void OnInitialized(System.EventArgs e) {
            base.OnInitialized(e);
            // Sizing becomes manual after initialization, so the window keeps its set size instead
            // of following its content.
            this.SizeToContent = System.Windows.SizeToContent.Manual;
        }
        private void OnLoaded(object sender, System.EventArgs e) {
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMinimizeButton(this);
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMaximizeButton(this);
            // The connector has to be set before Loaded fires, which is why EditConnection calls
            // SetConnector before ShowDialog.
            this.connectionEditor.SetConnector(this.GetConnector());
            this.connectionEditor.LoadSettings();
        }
        private void OnOkClick(object sender, System.Windows.RoutedEventArgs e) {
            // When validation fails, the dialog stays open and no settings are applied.
            if ((this.connectionEditor.Validate(null) == false)) {
                return;
            }
            this.connectionEditor.ApplySettings();
            this.DialogResult = new System.Nullable<bool>(true);
        }

        /// <summary>
        /// Launch distinct connection configuration editor for given connector.
        /// </summary>
        /// <param name="connector">Connector</param>
        /// <returns>true is user clicked OK, false otherwise</returns>
        public static bool EditConnection(Morph.CSContracts.DataConnectors.DbDataConnectorBase connector) {
            bool ok = true;
            Views.ConnectionSettingsWindow window = new Views.ConnectionSettingsWindow();
            window.SetConnector(connector);
            System.Nullable<bool> result = window.ShowDialog();
            // Returns true only for a true dialog result; both a false and a null result give
            // false.
            if (((result.GetValueOrDefault() == ok) 
                        && result.HasValue)) {
                return true;
            }
            return false;
        }
    }
}
