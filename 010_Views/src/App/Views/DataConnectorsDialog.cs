#pragma warning disable 1591
namespace App.Views
{
    internal sealed class DataConnectorsDialog : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        private System.Action closeCallback;
        internal DataConnectorsPanel Connectors;
        private bool contentLoaded = false;
        public DataConnectorsDialog()
        {
            InitializeComponent();
            InitializeConnectors();
        }
        public System.Action GetCloseCallback()
        {
            return closeCallback;
        }
        public void SetCloseCallback(System.Action callback)
        {
            closeCallback = callback;
        }
        public void ReloadDataConnectors()
        {
            Connectors.Reload();
        }
        public void ApplyDataConnectorChanges()
        {
            Connectors.ApplyChanges();
        }
        private void InitializeConnectors()
        {
            Connectors.SetConnectorsProvider(new System.Func<Morph.CSContracts.DataConnectors.DataConnectorCollection>(GetDataConnectors));
            Connectors.SetCreateHandler(new System.Func<ConnectorChoice, Morph.CSContracts.DataConnectors.DataConnectorBase>(CreateConnector));
            Connectors.SetEditHandler(new System.Func<Morph.CSContracts.DataConnectors.DataConnectorBase, System.Func<bool>, bool>(EditConnector));
            Connectors.SetRemoveHandler(new System.Func<Morph.CSContracts.DataConnectors.DataConnectorBase, bool>(RemoveConnector));
            Connectors.SetAddHandler(new System.Func<Morph.CSContracts.DataConnectors.DataConnectorBase, bool>(AddConnector));
            Connectors.SetCloseHandler(new System.Action(OnClose));
        }
        private Morph.CSContracts.DataConnectors.DataConnectorCollection GetDataConnectors()
        {
            return AppShell.GetProject().DataConnectors;
        }
        private Morph.CSContracts.DataConnectors.DataConnectorBase CreateConnector(ConnectorChoice choice)
        {
            return DataConnectorPicker.Show(choice, System.Windows.Window.GetWindow((System.Windows.DependencyObject)this));
        }
        private bool EditConnector(Morph.CSContracts.DataConnectors.DataConnectorBase connector, System.Func<bool> canSave)
        {
            return (object)DataConnectorPicker.Show(connector, System.Windows.Window.GetWindow((System.Windows.DependencyObject)this)) != null;
        }
        private bool RemoveConnector(Morph.CSContracts.DataConnectors.DataConnectorBase connector)
        {
            AppShell.GetProject().DataConnectors.Remove(connector);
            ErrorLogger.LogConnectorRemoved(connector.Name, false);
            AppShell.GetProject().IsChanged = true;
            return true;
        }
        private bool AddConnector(Morph.CSContracts.DataConnectors.DataConnectorBase connector)
        {
            AppShell.GetProject().DataConnectors.Add(connector);
            ErrorLogger.LogConnectorAdded(connector.Name, false);
            AppShell.GetProject().IsChanged = true;
            return true;
        }
        private void OnClose()
        {
            GetCloseCallback()?.Invoke();
        }
        public Morph.CSContracts.DataConnectors.DataConnectorBase GetSelectedConnector()
        {
            return Connectors.GetSelectedConnector();
        }
        public void SetSelectedConnector(Morph.CSContracts.DataConnectors.DataConnectorBase connector)
        {
            Connectors.SetSelectedConnector(connector);
        }
        public void SetFilterText(string text)
        {
            Connectors.SetFilterText(text);
        }
        public void SetSelectedName(string name)
        {
            Connectors.SetSelectedName(name);
        }
        public void SaveColumnWidths()
        {
            Connectors.SaveColumnWidths(AppShell.GetSettings().DataConnectorsDialogEmbeddedColumnWidths);
        }
        public void RestoreColumnWidths()
        {
            Connectors.RestoreColumnWidths(AppShell.GetSettings().DataConnectorsDialogEmbeddedColumnWidths);
        }
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCode()]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }
            contentLoaded = true;
            System.Uri resourceLocator = new System.Uri(StringLookup.Get(- 1811272008), System.UriKind.Relative);
            System.Windows.Application.LoadComponent((object)this, resourceLocator);
        }
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCode()]
        internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler)
        {
            return System.Delegate.CreateDelegate(delegateType, (object)this, handler);
        }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCode()]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            if (connectionId == 1)
            {
                Connectors = (DataConnectorsPanel)target;
            }
            else
            {
                contentLoaded = true;
            }
        }
    }
}
#pragma warning restore 1591
