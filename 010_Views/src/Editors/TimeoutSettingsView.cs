/*
 * Lets a user view and edit the select, command and export timeouts of a database data connector
 * through three input boxes. SetConnector stores the connector and copies its timeouts into the
 * boxes, ValidateTimeouts checks the boxes, and ApplyToConnector or WriteTimeouts copies the box
 * values back. The stored connector is the shared state, so SetConnector must run before
 * ApplyToConnector.
 */
namespace Editors {
    using Morph.CSContracts.DataConnectors;
    using System;
    using System.Windows.Controls;
    
    
    internal sealed partial class TimeoutSettingsView : UserControl {
        /// <summary>
        /// Set only through SetConnector and may be null, in which case loading leaves the boxes
        /// unchanged.
        /// </summary>
        private DbDataConnectorBase connector;

        public TimeoutSettingsView() {
            this.InitializeComponent();
        }

        private void LoadTimeouts() {
            if ((connector != null)) {
                this.SetSelectTimeout(connector.SelectTimeout);
                this.SetCommandTimeout(connector.CommandTimeout);
                this.SetExportTimeout(connector.ExportTimeout);
            }
        }

        /// <summary>
        /// Needs a non-null connector from SetConnector, since WriteTimeouts assigns to it
        /// directly.
        /// </summary>
        public void ApplyToConnector() {
            this.WriteTimeouts(connector);
        }

        /// <summary>
        /// Can write to any connector, not just the stored one; each box is read as an integer.
        /// </summary>
        public void WriteTimeouts(DbDataConnectorBase e) {
            e.SelectTimeout = GetSelectTimeout();
            e.CommandTimeout = GetCommandTimeout();
            e.ExportTimeout = GetExportTimeout();
        }

        /// <summary>
        /// Checks the select, command and export boxes in that order and returns false at the first
        /// failure, so the later boxes are not checked and never receive the action.
        /// </summary>
        public bool ValidateTimeouts(Action e) {
            if ((SelectTimeoutBox.Validate(@"pnm", e) == false)) {
                return false;
            }
            if ((CommandTimeoutBox.Validate(@"pnn", e) == false)) {
                return false;
            }
            if ((ExportTimeoutBox.Validate(@"pno", e) == false)) {
                return false;
            }
            return true;
        }

        private int GetSelectTimeout() {
            return SelectTimeoutBox.GetValueAsInt().Value;
        }

        private void SetSelectTimeout(int e) {
            SelectTimeoutBox.Value = e;
        }

        private int GetCommandTimeout() {
            return CommandTimeoutBox.GetValueAsInt().Value;
        }

        private void SetCommandTimeout(int e) {
            CommandTimeoutBox.Value = e;
        }

        private int GetExportTimeout() {
            return ExportTimeoutBox.GetValueAsInt().Value;
        }

        private void SetExportTimeout(int e) {
            ExportTimeoutBox.Value = e;
        }

        public DbDataConnectorBase GetConnector() {
            return connector;
        }

        /// <summary>
        /// Assigning a connector also reloads the boxes, which overwrites any values not yet
        /// written back.
        /// </summary>
        public void SetConnector(DbDataConnectorBase e) {
            connector = e;
            this.LoadTimeouts();
        }
    }
}
