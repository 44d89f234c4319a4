/*
 * A WPF user control that lets the user pick a server connection, either from a connector combo
 * box or from the application-wide server link, opens a session for it and shows a file browser
 * over that session. InitializeAsync sets the radio choice and subscribes to server-link state
 * changes. The radio, refresh and state-change handlers reload the connector through
 * ReloadServerConnectorAsync, which closes any open session first, and then open a new session and
 * load the browser root through ValidateConnectionAsync. The serverConnector field and the
 * ConnectionHelper session are the shared state: UpdateControls reads both to show or hide
 * controls, and Completed is raised after reloads and validations so the host can re-read them.
 */
using Morph.CSContracts;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Views
{
    internal sealed partial class ServerConnectorDialog : UserControl
    {
        /// <summary>
        /// Filters handed to each FileBrowser3 built in ValidateConnectionAsync; set only by
        /// InitializeAsync.
        /// </summary>
        string[] fileFilters;
        /// <summary>
        /// Connector currently in use; replaced on every reload and null when selecting a connector
        /// threw.
        /// </summary>
        Morph.CSContracts.DataConnectors.MorphServerDataConnector serverConnector;
        /// <summary>
        /// Owns the API client and session; its HasSession result decides browser visibility and
        /// whether CloseSessionAsync does anything.
        /// </summary>
        ConnectionHelper connectionHelper = new ConnectionHelper();
        public ServerConnectorDialog() => InitializeComponent();

        /// <summary>
        /// Removing the handler stops server-link state changes from reloading this control after
        /// it is unloaded; the session is closed last.
        /// </summary>
        private async void OnUnloaded(object sender, RoutedEventArgs e)
        {
            global::AppServices.GetServerLink().RemoveStateChangedHandler(OnServerStateChanged);
            ConnectorPanel.SubscribeChanges();
            await CloseSessionAsync();
        }

        /// <summary>
        /// Wraps the single filter in a one-element array.
        /// </summary>
        public async Task InitializeAsync(string fileFilter)
        {
            await InitializeAsync(new string[] { fileFilter });
        }

        /// <summary>
        /// Must run before the control is used, since it stores the filters, fills the combo box
        /// with the default connector name and picks a radio. The server link is chosen only when
        /// it is connected and the settings ask for it. The state-change handler is added last.
        /// </summary>
        public async Task InitializeAsync(string[] fileFilters)
        {
            this.fileFilters = fileFilters;
            string connectorName = GetDefaultConnectorName();
            ConnectorComboBox.Initialize(ResourceStrings.Lookup(1419641861), global::AppServices.GetDefault(), connectorName, true, true);
            await ConnectorPanel.InitializeAsync();
            if (global::AppServices.GetServerLink().GetState() == PanelState.Connected && global::AppServices.GetSettings().UseServerLinkInDialogs)
            {
                ServerLinkRadio.IsChecked = true;
            }
            else
            {
                DataConnectorRadio.IsChecked = true;
            }
            UpdateControls();
            global::AppServices.GetServerLink().AddStateChangedHandler(OnServerStateChanged);
        }

        /// <summary>
        /// Every state change reloads the connector, but validation runs only when the link is
        /// connected, so a disconnect leaves the dialog without a session.
        /// </summary>
        private async void OnServerStateChanged(object sender, EventArgs e)
        {
            await ReloadServerConnectorAsync();
            if (global::AppServices.GetServerLink().GetState() == PanelState.Connected)
            {
                await ValidateConnectionAsync();
            }
        }

        /// <summary>
        /// Focusing or clicking the server-link area selects its radio.
        /// </summary>
        private void OnServerLinkGotFocus(object sender, KeyboardFocusChangedEventArgs e) => ServerLinkRadio.IsChecked = true;
        private void OnServerLinkMouseDown(object sender, MouseButtonEventArgs e)
        {
            ServerLinkRadio.IsChecked = true;
            ServerLinkRadio.Focus();
        }

        private async void OnRefreshRequested(object sender, EventArgs e)
        {
            await ReloadServerConnectorAsync();
            if (global::AppServices.GetServerLink().GetState() == PanelState.Connected)
            {
                await ValidateConnectionAsync();
            }
        }

        private async void OnValidateClicked(object sender, RoutedEventArgs e)
        {
            await ValidateConnectionAsync();
        }

        private async void OnReloadRequested(object sender, EventArgs e)
        {
            await ReloadServerConnectorAsync();
        }

        private void OnBrowserSettingsChanged(object sender, EventArgs e) => OnSettingsChanged(EventArgs.Empty);
        private void OnBrowserObjectSelected(object sender, ObjectEventArgs e) => OnObjectSelected(e);
        /// <summary>
        /// Logs the exception with the action and the server URL, then shows the action in lower
        /// case with the exception message.
        /// </summary>
        private void OnBrowserError(object sender, ErrorEventArgs e)
        {
            ErrorReporter.Report(e.GetException(), e.GetAction() + ResourceStrings.Lookup(1419664073) + GetServerConnector().ServerUrl);
            global::MessageService.ShowError(ResourceStrings.Lookup(1419730331) + e.GetAction().ToLower() + ResourceStrings.Lookup(1419730342) + e.GetException().Message, null);
        }

        /// <summary>
        /// Reloading before validating makes the new session belong to the newly selected
        /// connector; the choice is saved to settings only after that.
        /// </summary>
        private async void OnServerLinkChecked(object sender, RoutedEventArgs e)
        {
            UpdateControls();
            await ReloadServerConnectorAsync();
            if (global::AppServices.GetServerLink().GetState() == PanelState.Connected)
            {
                await ValidateConnectionAsync();
            }
            global::AppServices.GetSettings().UseServerLinkInDialogs = true;
        }

        /// <summary>
        /// Validation runs only when the selected connector has a non-blank URL, so an unset
        /// combo-box choice does not try to connect.
        /// </summary>
        private async void OnDataConnectorChecked(object sender, RoutedEventArgs e)
        {
            UpdateControls();
            await ReloadServerConnectorAsync();
            if (HasServerUrl())
            {
                await ValidateConnectionAsync();
            }
            global::AppServices.GetSettings().UseServerLinkInDialogs = false;
        }

        /// <summary>
        /// Does nothing before the control is initialized. The combo box and validate button show
        /// only in data-connector mode, where validate is enabled only with a server URL; the
        /// browser and status text show only while a session is open.
        /// </summary>
        void UpdateControls()
        {
            if (IsInitialized)
            {
                Morph.CSContracts.Util.WpfUtil.SetVisibility(DataConnectorRadio.IsChecked, new UIElement[] { ConnectorComboBox, ValidateButton });
                if (DataConnectorRadio.IsChecked.Value) ValidateButton.IsEnabled = HasServerUrl();
                Morph.CSContracts.Util.WpfUtil.SetVisibility(IsSessionValid(), new UIElement[] { FileBrowser, StatusTextBlock });
            }
        }
        /// <summary>
        /// Returns the stored connector name only when it is non-empty and still found among the
        /// shared connectors; otherwise the default definition's name if that default is shared,
        /// else an empty string.
        /// </summary>
        string GetDefaultConnectorName()
        {
            Morph.CSContracts.DataConnectors.DataConnectorDefinition def = new Morph.CSContracts.DataConnectors.DataConnectorDefinition();
            ArgumentGuard.ApplyDefaults<Morph.CSContracts.DataConnectors.MorphServerDataConnector>(def, false);
            if (!string.IsNullOrEmpty(global::AppServices.GetSettings().ServerConnectorName) &&
                (global::AppServices.GetDefault().SharedDataConnectors.FindByKey(global::AppServices.GetSettings().ServerConnectorName) != null)) return global::AppServices.GetSettings().ServerConnectorName;
            if (def.IsShared) return def.Name;
            return string.Empty;
        }

        /// <summary>
        /// The null check comes first so reading ServerUrl does not fail when no connector is set.
        /// </summary>
        bool HasServerUrl() => GetServerConnector() != null && !string.IsNullOrWhiteSpace(GetServerConnector().ServerUrl);

        /// <summary>
        /// Closing first keeps a session from outliving its connector; Completed is raised so the
        /// host can react to the new state.
        /// </summary>
        private async Task ReloadServerConnectorAsync()
        {
            await CloseSessionAsync();
            SetServerConnector(GetSelectedConnector());
            UpdateControls();
            OnCompleted(EventArgs.Empty);
        }

        /// <summary>
        /// An exception from either source is shown to the user and becomes null, which later
        /// checks treat as no connector.
        /// </summary>
        public Morph.CSContracts.DataConnectors.MorphServerDataConnector GetSelectedConnector()
        {
            try
            {
                if (DataConnectorRadio.IsChecked.Value)
                {
                    return ConnectorComboBox.GetDataConnector<Morph.CSContracts.DataConnectors.MorphServerDataConnector>();
                }
                else
                {
                    return global::AppServices.GetServerLink().GetConnector();
                }
            }
            catch (Exception ex)
            {
                global::MessageService.ShowError(ex.Message, null);
                return null;
            }
        }

        /// <summary>
        /// Does nothing without a connector. A shared connector's name is remembered in settings
        /// before connecting. If no session results, the method returns without raising Completed;
        /// on failure the controls are updated and Completed raised before the error is shown.
        /// </summary>
        private async Task ValidateConnectionAsync()
        {
            if (GetServerConnector() == null) return;
            if (GetServerConnector().IsShared)
            {
                global::AppServices.GetSettings().ServerConnectorName = GetServerConnector().Name;
            }
            try
            {
                await connectionHelper.OpenSessionAsync(GetServerConnector());
                if (!connectionHelper.HasSession()) return;
                FileBrowser3 browser = new FileBrowser3(GetServerConnector(), GetApiClient(), GetApiSession(), true, fileFilters);
                await FileBrowser.LoadRootAsync(browser);
                UpdateControls();
                OnCompleted(EventArgs.Empty);
            }
            catch (Exception ex)
            {
                UpdateControls();
                OnCompleted(EventArgs.Empty);
                global::MessageService.ShowError(ResourceStrings.Lookup(1419713380) + ex.Message, null);
            }
        }

        /// <summary>
        /// A no-op without a session; close errors are shown rather than thrown, so unloading and
        /// reloading carry on.
        /// </summary>
        private async Task CloseSessionAsync()
        {
            if (!connectionHelper.HasSession()) return;
            try
            {
                await connectionHelper.CloseSessionAsync();
            }
            catch (Exception ex)
            {
                global::MessageService.ShowError(ResourceStrings.Lookup(1419713291) + ex.Message, null);
            }
        }

        public string StatusMessage
        {
            get => StatusTextBlock.Text;
            set => StatusTextBlock.Text = value;
        }
        public Morph.CSContracts.FileBrowser.FileBrowserItem GetSelectedItem() => FileBrowser.GetSelectedItem();
        public Morph.CSContracts.FileBrowser.File GetSelectedFile() => FileBrowser.GetSelectedFile();
        public Morph.CSContracts.FileBrowser.Folder GetSelectedFolder() => FileBrowser.GetSelectedFolder();
        /// <summary>
        /// Reads the separator from the browser loaded by ValidateConnectionAsync.
        /// </summary>
        public string GetPathSeparator() => FileBrowser.GetBrowser().PathSeparator;
        public Task FlushBrowserAsync()
        {
            return FileBrowser.RefreshSelectionAsync();
        }
        public void SelectPath(string path) => FileBrowser.SelectItemByPath(path);
        public bool IsServerLinkChecked() => ServerLinkRadio.IsChecked.Value;
        /// <summary>
        /// Also the switch UpdateControls uses for browser and status visibility.
        /// </summary>
        public bool IsSessionValid() => connectionHelper.HasSession();
        public Morph.Server.Sdk.Client.MorphServerApiClient GetApiClient() => connectionHelper.GetApiClient();
        public Morph.Server.Sdk.Model.ApiSession GetApiSession() => connectionHelper.GetApiSession();
        public Morph.CSContracts.DataConnectors.MorphServerDataConnector GetServerConnector() => serverConnector;
        void SetServerConnector(Morph.CSContracts.DataConnectors.MorphServerDataConnector connector) => serverConnector = connector;
        /// <summary>
        /// Raised after each reload and after each validation that either succeeds or throws.
        /// </summary>
        public event EventHandler Completed;
        public event EventHandler SettingsChanged;
        public event ObjectEventHandler ObjectSelected;
        protected void OnCompleted(EventArgs e) => Completed?.Invoke(this, e);
        protected void OnSettingsChanged(EventArgs e) => SettingsChanged?.Invoke(this, e);
        protected void OnObjectSelected(ObjectEventArgs e) => ObjectSelected?.Invoke(this, e);
    }
}
