using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;

namespace App.Views
{
    internal sealed class DataConnectorsDialog2 : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        private bool hasChanges;
        private Action completedCallback;
        private bool hasRepositoryError;
        private bool isRepositoryClosed;
        internal RadioButton LocalRadio;
        internal EmailInputBox RepositoryPathBox;
        internal ConnectorComboControl RecentRepositoriesButton;
        internal System.Windows.Controls.Button PasteButton;
        internal System.Windows.Controls.Button ImportButton;
        internal RadioButton ServerRadio;
        internal StatusView SelectorHost;
        internal ConnectorGridControl ConnectorGrid;
        internal EmptyStateControl EmptyStatePanel;
        internal StackPanel ErrorHost;
        internal ErrorPanel StatusPanel;
        internal ActionBarControl ActionBar;
        private bool contentLoaded;
        private string pendingPath = string.Empty;

        public DataConnectorsDialog2()
        {
            if (WpfUtil.IsDesignMode()) { return; }
            this.InitializeComponent();
        }

        public bool GetHasChanges()
        {
            return this.hasChanges;
        }

        private void SetHasChanges(bool value)
        {
            this.hasChanges = value;
        }

        public Action GetCompletedCallback()
        {
            return this.completedCallback;
        }

        public void SetCompletedCallback(Action callback)
        {
            this.completedCallback = callback;
        }

        protected override void OnInitialized(EventArgs e)
        {
            this.InitializeRepositoryDialog();
            AppContext2.RecentRepositories().AttachMenuItems(this.RecentRepositoriesButton.GetMenu().Items);
            AppContext2.RecentRepositories().AddMenuItemClickedHandler(new ObjectEventHandler<Tuple<MenuItem, string>>(this.RepositoryDialog_CreateRepositoryMenuItemClicked));
            if (ConnectorRegistry.IsRepositoryOpen())
            {
                this.ShowRepositoryOpened(this.pendingPath);
                this.pendingPath = string.Empty;
            }
            else if (ConnectorRegistry.IsRepositoryClosed())
            {
                this.ShowRepositoryClosed();
            }
            else if (ConnectorRegistry.HasRepositoryError())
            {
                this.ShowRepositoryError(ConnectorRegistry.GetRepositoryError());
            }
            this.SelectorHost.Attach();
            this.SubscribeRepositoryEvents();
            AppHost.AddConnectionStateChangedHandler(new EventHandler(this.OnConnectionStateChanged));
            base.OnInitialized(e);
        }

        private void OnConnectionStateChanged(object sender, EventArgs e)
        {
            if (AppHost.GetConnectionState() == ConnectionState.Connected && this.IsServerRepository())
            {
                this.ApplyRepositoryState();
            }
        }

        private void RepositoryDialog_RepositoryOpening(object sender, EventArgs e)
        {
            this.ShowRepositoryOpened(this.pendingPath);
            this.pendingPath = string.Empty;
        }

        private void RepositoryDialog_RepositoryOpeningError(object sender, EventArgs e)
        {
            this.ShowRepositoryError(ConnectorRegistry.GetRepositoryError());
        }

        private void RepositoryDialog_RepositoryDiscarding(object sender, EventArgs e)
        {
            this.ShowRepositoryClosed();
        }

        private void InitializeRepositoryDialog()
        {
            this.ConnectorGrid.SetConnectorsProvider(() => ConnectorRegistry.GetConnectors());
            this.ConnectorGrid.SetCanModifyProvider(() => ConnectorRegistry.CheckCanModify(Window.GetWindow(this)));
            this.ConnectorGrid.SetCreateHandler((ConnectorDefinition type) => this.CreateConnector(type));
            this.ConnectorGrid.SetEditHandler((DataConnectorBase connector, Func<bool> getAnotherName) => this.EditConnector(connector, getAnotherName));
            this.ConnectorGrid.SetDeleteHandler((DataConnectorBase connector) => this.DeleteConnector(connector));
            this.ConnectorGrid.SetResetHandler((DataConnectorBase connector) =>
            {
                try
                {
                    ConnectorRegistry.ResetConnector(connector);
                    ErrorLogger.LogConnectorReset(connector.Name, true);
                    this.SetHasChanges(true);
                    return true;
                }
                catch (Exception er)
                {
                    AggregateException aggregateException = er as AggregateException;
                    if (aggregateException != null) { er = aggregateException.InnerExceptions[0]; }
                    MessageDialogs.ShowError(string.Format(this.Localize(StringResources.GetString(1620365021)), er.Message), this);
                    return false;
                }
            });
            this.ConnectorGrid.SetReloadHandler(() => this.ApplyRepositoryState());
            this.ConnectorGrid.SetSelectionCompletedHandler(() => this.InvokeCompletedCallback());
        }

        private async void ApplyRepositoryState()
        {
            ConnectorRegistry.SetUseServerRepository(this.IsServerRepository());
            ConnectorRegistry.SetRepositoryPath(this.GetRepositoryPath());
            if (ConnectorRegistry.UseServerRepository() && AppHost.GetConnectionState() == ConnectionState.Disconnected)
            {
                await AppHost.ConnectAsync(CancellationToken.None);
            }
            ConnectorRegistry.OpenRepository();
        }

        private DataConnectorBase CreateConnector(ConnectorDefinition newType)
        {
            DataConnectorBase result = DataConnectorFactory.ShowConnectorEditor(newType, Window.GetWindow(this));
            if (result != null) { this.SetHasChanges(true); }
            return result;
        }

        private bool EditConnector(DataConnectorBase dataConnector, Func<bool> getAnotherName)
        {
            bool result = DataConnectorFactory.ShowConnectorEditor(dataConnector, getAnotherName, Window.GetWindow(this)) != null;
            if (result) { this.SetHasChanges(true); }
            return result;
        }

        private bool DeleteConnector(DataConnectorBase dataConnector)
        {
            try
            {
                ConnectorRegistry.DeleteConnector(dataConnector);
                ErrorLogger.LogConnectorDeleted(dataConnector.Name, true);
                this.SetHasChanges(true);
                return true;
            }
            catch (Exception er)
            {
                AggregateException aggregateException = er as AggregateException;
                if (aggregateException != null) { er = aggregateException.InnerExceptions[0]; }
                MessageDialogs.ShowError(string.Format(this.Localize(StringResources.GetString(1620365021)), er.Message), this);
                return false;
            }
        }

        private void InvokeCompletedCallback()
        {
            this.GetCompletedCallback()?.Invoke();
        }

        private void ShowRepositoryOpened(string selectFileWithName)
        {
            this.isRepositoryClosed = false;
            this.hasRepositoryError = false;
            this.RefreshControlStates();
            this.StatusPanel.ShowError(null, null);
            this.ConnectorGrid.LoadConnectors();
            this.ConnectorGrid.SelectConnectorByName(selectFileWithName);
        }

        private void ShowRepositoryClosed()
        {
            this.isRepositoryClosed = true;
            this.hasRepositoryError = false;
            this.RefreshControlStates();
            this.ConnectorGrid.ClearConnectors();
            this.StatusPanel.ShowError(null, null);
        }

        private void ShowRepositoryError(Exception e)
        {
            this.hasRepositoryError = true;
            this.isRepositoryClosed = false;
            this.RefreshControlStates();
            this.ConnectorGrid.ClearConnectors();
            this.StatusPanel.ShowError(e, null);
        }

        public DataConnectorBase GetSelectedConnector()
        {
            return this.ConnectorGrid.GetSelectedConnector();
        }

        public void SetSelectedConnector(DataConnectorBase selectedConnector)
        {
            this.ConnectorGrid.SetSelectedConnector(selectedConnector);
        }

        private void OnLocalRadioChecked(object sender, RoutedEventArgs e)
        {
            this.SetHasChanges(true);
            this.ApplyRepositoryState();
            this.RefreshControlStates();
        }

        private void OnServerRadioChecked(object sender, RoutedEventArgs e)
        {
            this.SetHasChanges(true);
            this.ApplyRepositoryState();
            this.RefreshControlStates();
        }

        private void OnCreateRepositoryClick(object sender, RoutedEventArgs e)
        {
            string fileName = FileDialogs.ShowSaveFileDialog(this.Localize(StringResources.GetString(1620442184)), StringResources.GetString(1620440862), StringResources.GetString(1620442226), this.GetRepositoryPath(), true, Window.GetWindow(this));
            if (!string.IsNullOrEmpty(fileName)) { this.CreateRepository(fileName); }
        }

        private void RepositoryDialog_CreateRepositoryMenuItemClicked(object sender, ObjectEventArgs<Tuple<MenuItem, string>> e)
        {
            this.CreateRepository(e.Object.Item2);
        }

        private void OnImportButtonClick(object sender, RoutedEventArgs e)
        {
            this.ImportConnectors();
        }

        private void OnPasteButtonClick(object sender, RoutedEventArgs e)
        {
            this.PastePathFromClipboard();
        }

        private async void OnApplyClick(object sender, RoutedEventArgs e)
        {
            if (this.IsServerRepository())
            {
                await AppHost.ConnectAsync(CancellationToken.None);
            }
            else
            {
                this.ApplyRepositoryState();
            }
        }

        public void RefreshControlStates()
        {
            WpfUtil.SetVisibility(!this.IsServerRepository(), new UIElement[] { this.RepositoryPathBox, this.RecentRepositoriesButton, this.PasteButton, this.ImportButton });
            WpfUtil.EnableControls(!this.IsServerRepository() && !ConnectorRegistry.IsRepositoryClosed(), new UIElement[] { this.RecentRepositoriesButton, this.PasteButton, this.ImportButton });
            WpfUtil.SetVisibility(!this.hasRepositoryError && !this.isRepositoryClosed, new UIElement[] { this.ConnectorGrid });
            WpfUtil.SetVisibility(this.hasRepositoryError, new UIElement[] { this.ErrorHost });
            WpfUtil.SetVisibility(this.isRepositoryClosed, new UIElement[] { this.EmptyStatePanel });
            this.ConnectorGrid.AllowCreate = ConnectorRegistry.CanCreateConnectors() && !this.hasRepositoryError && !this.isRepositoryClosed;
            this.ConnectorGrid.AllowEdit = ConnectorRegistry.CanEditConnectors() && !this.hasRepositoryError && !this.isRepositoryClosed;
            this.ConnectorGrid.AllowDelete = ConnectorRegistry.CanDeleteConnectors() && !this.hasRepositoryError && !this.isRepositoryClosed;
            this.ConnectorGrid.AllowReset = ConnectorRegistry.CanResetConnectors() && !this.hasRepositoryError && !this.isRepositoryClosed;
            this.ConnectorGrid.AllowSelection = !this.hasRepositoryError && !this.isRepositoryClosed;
            this.ConnectorGrid.UpdateCommands();
        }

        private void CreateRepository(string fileName)
        {
            try
            {
                this.SetRepositoryPath(fileName);
                AppContext2.RecentRepositories().AddRecentFile(this.GetRepositoryPath());
                this.SetHasChanges(true);
                ConnectorRegistry.OpenRepository(this.GetRepositoryPath());
            }
            catch (Exception er3)
            {
                AggregateException aggregateException = er3 as AggregateException;
                if (aggregateException != null) { er3 = aggregateException.InnerExceptions[0]; }
                MessageDialogs.ShowError(string.Format(this.Localize(StringResources.GetString(1620442124)), er3.Message), this);
                AppContext2.RecentRepositories().RemoveRecentFile(fileName);
            }
        }

        private void PastePathFromClipboard()
        {
            string fileName = ClipboardService.GetText();
            if (!string.IsNullOrEmpty(fileName))
            {
                this.SetRepositoryPath(fileName);
                this.SetHasChanges(true);
                this.ApplyRepositoryState();
                AppContext2.RecentRepositories().AddRecentFile(this.GetRepositoryPath());
            }
        }

        private void ImportConnectors()
        {
            string first;
            string second;
            if (FileSelectionDialog.Show(this.Localize(StringResources.GetString(1620442566)), out first, out second, true, true, true, null, Window.GetWindow(this)))
            {
                try
                {
                    ConnectorRegistry.ImportConnectors(second, first);
                }
                catch (Exception er)
                {
                    AggregateException aggregateException = er as AggregateException;
                    if (aggregateException != null) { er = aggregateException.InnerExceptions[0]; }
                    MessageDialogs.ShowError(string.Format(this.Localize(StringResources.GetString(1620442599)), er.Message), this);
                }
            }
        }

        private string GetRepositoryPath()
        {
            return this.RepositoryPathBox.Text;
        }

        private void SetRepositoryPath(string fileName)
        {
            this.RepositoryPathBox.Text = fileName;
        }

        private bool IsServerRepository()
        {
            return this.ServerRadio.IsChecked.Value;
        }

        private void SetServerRepository(bool value)
        {
            if (value)
            {
                this.ServerRadio.IsChecked = true;
                return;
            }
            this.LocalRadio.IsChecked = true;
        }

        public void FilterConnectors(string filter)
        {
            this.ConnectorGrid.Filter(filter);
        }

        public void SetPendingPath(string name)
        {
            if (ConnectorRegistry.IsRepositoryOpen() && !CollectionUtil.IsListNullOrEmpty(this.ConnectorGrid.GetConnectors()))
            {
                this.ConnectorGrid.SelectConnectorByName(name);
                return;
            }
            this.pendingPath = name;
        }

        public void UnsubscribeAllEvents()
        {
            AppContext2.RecentRepositories().RemoveMenuItemClickedHandler(new ObjectEventHandler<Tuple<MenuItem, string>>(this.RepositoryDialog_CreateRepositoryMenuItemClicked));
            AppHost.RemoveConnectionStateChangedHandler(new EventHandler(this.OnConnectionStateChanged));
            this.UnsubscribeRepositoryEvents();
        }

        public void SubscribeRepositoryEvents()
        {
            ConnectorRegistry.AddRepositoryOpenedHandler(new EventHandler(this.RepositoryDialog_RepositoryOpening));
            ConnectorRegistry.AddRepositoryClosedHandler(new EventHandler(this.RepositoryDialog_RepositoryDiscarding));
            ConnectorRegistry.AddRepositoryOpenFailedHandler(new EventHandler(this.RepositoryDialog_RepositoryOpeningError));
        }

        public void UnsubscribeRepositoryEvents()
        {
            ConnectorRegistry.RemoveRepositoryOpenedHandler(new EventHandler(this.RepositoryDialog_RepositoryOpening));
            ConnectorRegistry.RemoveRepositoryClosedHandler(new EventHandler(this.RepositoryDialog_RepositoryDiscarding));
            ConnectorRegistry.RemoveRepositoryOpenFailedHandler(new EventHandler(this.RepositoryDialog_RepositoryOpeningError));
        }

        private string Localize(string text)
        {
            return Localizer.Localize(this, text) ?? string.Empty;
        }

        public void LoadSettings()
        {
            this.LocalRadio.Checked -= this.OnLocalRadioChecked;
            this.ServerRadio.Checked -= this.OnServerRadioChecked;
            this.SetRepositoryPath(AppContext2.Settings().DataConnectorRepositoryFileName);
            this.SetServerRepository(AppContext2.Settings().UseServerRepository);
            this.ConnectorGrid.LoadColumnWidths(AppContext2.Settings().DataConnectorsDialogSharedColumnWidths);
            this.LocalRadio.Checked += this.OnLocalRadioChecked;
            this.ServerRadio.Checked += this.OnServerRadioChecked;
            this.RefreshControlStates();
        }

        public void SaveSettings()
        {
            AppContext2.Settings().DataConnectorRepositoryFileName = this.GetRepositoryPath();
            AppContext2.Settings().UseServerRepository = this.IsServerRepository();
            this.ConnectorGrid.SaveColumnWidths(AppContext2.Settings().DataConnectorsDialogSharedColumnWidths);
            AppContext2.SaveSettings();
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }
            contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(StringResources.GetString(1620442553), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal System.Delegate CreateHandlerDelegate(System.Type delegateType, string handler)
        {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.LocalRadio = ((RadioButton)target);
                    return;
                case 2:
                    this.RepositoryPathBox = ((EmailInputBox)target);
                    return;
                case 3:
                    this.RecentRepositoriesButton = ((ConnectorComboControl)target);
                    return;
                case 4:
                    this.PasteButton = ((System.Windows.Controls.Button)target);
                    this.PasteButton.Click += new System.Windows.RoutedEventHandler(this.OnPasteButtonClick);
                    return;
                case 5:
                    this.ImportButton = ((System.Windows.Controls.Button)target);
                    this.ImportButton.Click += new System.Windows.RoutedEventHandler(this.OnImportButtonClick);
                    return;
                case 6:
                    this.ServerRadio = ((RadioButton)target);
                    return;
                case 7:
                    this.SelectorHost = ((StatusView)target);
                    return;
                case 8:
                    this.ConnectorGrid = ((ConnectorGridControl)target);
                    return;
                case 9:
                    this.EmptyStatePanel = ((EmptyStateControl)target);
                    return;
                case 10:
                    this.ErrorHost = ((StackPanel)target);
                    return;
                case 11:
                    this.StatusPanel = ((ErrorPanel)target);
                    return;
                case 12:
                    this.ActionBar = ((ActionBarControl)target);
                    return;
                default:
                    this.contentLoaded = true;
                    return;
            }
        }
    }
}
