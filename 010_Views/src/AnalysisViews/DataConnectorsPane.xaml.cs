/*
 * Embeds a connectors list that works directly on the current project's DataConnectors collection,
 * which is re-fetched from AppHost on each call. Create and edit open ConnectorPicker. Add and
 * remove change the collection, log the change and mark the project as changed. A close request
 * from the list is forwarded to whatever callback the owner set, and column widths are saved to
 * and restored from the same settings entry.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.DataConnectors;

namespace AnalysisViews
{
    internal sealed partial class DataConnectorsPane : UserControl
    {
        /// <summary>
        /// Stays null until the owner calls SetCloseCallback; OnCloseRequested then invokes it with
        /// a null check.
        /// </summary>
        private Action closeCallback;

        public DataConnectorsPane()
        {
            InitializeComponent();
            InitializeConnectorsView();
        }

        public Action GetCloseCallback()
        {
            return closeCallback;
        }

        public void SetCloseCallback(Action value)
        {
            closeCallback = value;
        }

        public void ReloadConnectors()
        {
            ConnectorsView.Reload();
        }

        public void CommitConnectors()
        {
            ConnectorsView.Commit();
        }

        private void InitializeConnectorsView()
        {
            ConnectorsView.SetConnectorsProvider(GetConnectors);
            ConnectorsView.SetCreateConnectorFunc(CreateConnector);
            ConnectorsView.SetEditConnectorFunc(EditConnector);
            // Removal always reports success, and the project is flagged as changed after the
            // collection and log are updated.
            ConnectorsView.SetRemoveConnectorFunc(connector =>
            {
                AppHost.GetProject().DataConnectors.Remove(connector);
                Logger.ConnectorRemoved(connector.Name, false);
                AppHost.GetProject().IsChanged = true;
                return true;
            });
            ConnectorsView.SetAddConnectorFunc(connector =>
            {
                AppHost.GetProject().DataConnectors.Add(connector);
                Logger.ConnectorAdded(connector.Name, false);
                AppHost.GetProject().IsChanged = true;
                return true;
            });
            ConnectorsView.SetCloseAction(OnCloseRequested);
        }

        private DataConnectorCollection GetConnectors()
        {
            return AppHost.GetProject().DataConnectors;
        }

        private DataConnectorBase CreateConnector(ConnectorKind kind)
        {
            // The picker's owner is whatever window currently hosts this pane.
            return ConnectorPicker.Open(kind, Window.GetWindow(this));
        }

        private bool EditConnector(DataConnectorBase connector, Func<bool> validate)
        {
            // Editing counts as successful whenever the picker returns a connector rather than
            // null.
            return ConnectorPicker.Open(connector, Window.GetWindow(this)) != null;
        }

        private void OnCloseRequested()
        {
            GetCloseCallback()?.Invoke();
        }

        public DataConnectorBase GetSelectedConnector()
        {
            return ConnectorsView.GetSelectedConnector();
        }

        public void SetSelectedConnector(DataConnectorBase connector)
        {
            ConnectorsView.SetSelectedConnector(connector);
        }

        public void SetFilterText(string text)
        {
            ConnectorsView.SetFilterText(text);
        }

        public void SetSearchText(string text)
        {
            ConnectorsView.SetSearchText(text);
        }

        public void SaveColumnWidths()
        {
            // Save and restore share the embedded-dialog width setting, so widths persist across
            // openings of this pane.
            ConnectorsView.SaveColumnWidths(AppHost.GetSettings().DataConnectorsDialogEmbeddedColumnWidths);
        }

        public void RestoreColumnWidths()
        {
            ConnectorsView.RestoreColumnWidths(AppHost.GetSettings().DataConnectorsDialogEmbeddedColumnWidths);
        }
    }
}
