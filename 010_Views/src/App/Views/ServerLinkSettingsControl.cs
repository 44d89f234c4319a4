/*
 * Hosts a choice between a local data connector and the application's shared server link, connects
 * to the chosen server, and then shows a file browser for it. Choosing a radio button, connector
 * or session change runs ConnectToServerAsync, which reloads stored credentials and records the
 * selected connector. AuthenticateFromDataConnectorAsync then opens a session through the shared
 * ConnectorSession and hands its client and session to the browser. After each step,
 * SetComponentsEnabledState recomputes which controls show from the radio, the connector and the
 * session state, and the Changed event tells the owner to re-read that state.
 */
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.FileBrowser;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Model;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace App.Views
{
    internal sealed partial class ServerLinkSettingsControl : UserControl
    {
        public event EventHandler Changed;

        public event EventHandler SelectionChanged;

        public event ObjectEventHandler ObjectChanged;

        /// <summary>
        /// Connector names passed to Load and forwarded unchanged into the browser's
        /// FileDialogSettings.
        /// </summary>
        private string[] _dataConnectors;

        /// <summary>
        /// Connector chosen by the last ConnectToServerAsync; null until then or when selection
        /// failed.
        /// </summary>
        private MorphServerDataConnector _morphServerDataConnector;

        /// <summary>
        /// Holds the server connection, client and session; its state drives IsSessionActive and
        /// ShowsFileBrowser.
        /// </summary>
        private ConnectorSession _morphServerViewModel = new ConnectorSession();

        public string StatusText
        {
            get
            {
                return this.StatusTextBlock.Text;
            }
            set
            {
                this.StatusTextBlock.Text = value;
            }
        }

        public ServerLinkSettingsControl()
        {
            this.InitializeComponent();
            // Sets the initial visibility before Load has supplied any connector.
            this.SetComponentsEnabledState();
        }

        public void Load(string dataConnector)
        {
            // Wraps the single name in a one-element array so both overloads share one path.
            this.Load(new string[]
            {
                dataConnector
            });
        }

        public void Load(string[] dataConnectors)
        {
            this.SetComponentsEnabledState();
            this._dataConnectors = dataConnectors;
            // Fills the combo box with the remembered or default connector name.
            string defaultValue = this.GetDefaultValue();
            this.ConnectorComboBox.Initialize(StringLookup.GetString(1634202303), AppServices.GetConnectorContext(), defaultValue, true, true);
            this.ServerPanel.Initialize();
            // The server link is preselected only when the host is in server-link mode and the
            // user last chose it in a dialog. Setting IsChecked raises that radio's Checked event.
            if (ConnectorHostProvider.GetUseServerLink() == ServerLinkMode.ServerLink && AppServices.GetSettings().UseServerLinkInDialogs)
            {
                this.ServerLinkRadio.IsChecked = new bool?(true);
            }
            else
            {
                this.LocalRadio.IsChecked = new bool?(true);
            }
            this.SetComponentsEnabledState();
            // Subscribes last, so that session changes raised while the control is still loading
            // are not handled here.
            ConnectorHostProvider.AddSessionChangedHandler(new EventHandler(this.OnSessionChanged));
        }

        public async void StartServerLinkSetup()
        {
            // Unsubscribes while credentials are reloaded, so a session change raised by this
            // reload does not start a second connection. A new delegate for the same instance and
            // method compares equal, so the removal matches the earlier subscription.
            ConnectorHostProvider.RemoveSessionChangedHandler(new EventHandler(this.OnSessionChanged));
            this.ServerPanel.Reset();
            await this.AuthenticateFromStoredCredentialsAsync();
            ConnectorHostProvider.AddSessionChangedHandler(new EventHandler(this.OnSessionChanged));
        }

        private async void OnSessionChanged(object s, EventArgs e)
        {
            // Re-reads the connector first, so the authentication below uses the connector that is
            // current after the change.
            await this.ConnectToServerAsync();
            if (ConnectorHostProvider.GetUseServerLink() == ServerLinkMode.ServerLink)
            {
                await this.AuthenticateFromDataConnectorAsync();
            }
        }

        private async void ServerLinkRadio_Checked(object sender, RoutedEventArgs e)
        {
            this.SetComponentsEnabledState();
            await this.ConnectToServerAsync();
            // The mode is checked again after the await, because the host can leave server-link
            // mode while the connection runs.
            if (ConnectorHostProvider.GetUseServerLink() == ServerLinkMode.ServerLink)
            {
                await this.AuthenticateFromDataConnectorAsync();
            }
            // Remembered so that Load preselects the same option next time.
            AppServices.GetSettings().UseServerLinkInDialogs = true;
        }

        private async void LocalRadio_Checked(object sender, RoutedEventArgs e)
        {
            this.SetComponentsEnabledState();
            await this.ConnectToServerAsync();
            // A local connector authenticates only once it has a server URL. With an empty combo
            // box, only the connector is recorded.
            if (this.IsServerUrlSpecified())
            {
                await this.AuthenticateFromDataConnectorAsync();
            }
            AppServices.GetSettings().UseServerLinkInDialogs = false;
        }

        private async void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            await this.AuthenticateFromDataConnectorAsync();
        }

        /// <summary>
        /// Only records the new connector; the user must press Confirm to authenticate with it.
        /// </summary>
        private async void ConnectorComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            await this.ConnectToServerAsync();
        }

        private void OnPathChanged(object sender, PathChangedArgs e)
        {
            // Shows the picked path in the text box, which appears only while no browser is shown.
            this.PathBox.SetPath(e.GetPath(), null);
            this.SetComponentsEnabledState();
        }

        private void OnPathCanceled(object sender, EventArgs e)
        {
            this.PathBox.SetPath(null, null);
            this.SetComponentsEnabledState();
        }

        private void Browser_Changed(object sender, EventArgs e)
        {
            this.OnSelectionChanged(EventArgs.Empty);
        }

        private void Browser_ObjectChanged(object sender, ObjectEventArgs e)
        {
            this.OnObjectChanged(e);
        }

        private void OnConnectorError(object sender, ErrorEventArgs e)
        {
            // Logs the failed operation together with the server URL of the current connector.
            DialogService2.LogError(e.GetException(), e.GetOperation() + StringLookup.GetString(1634042388) + this.GetServerConnector().ServerUrl);
            Dialogs.ShowInformation(StringLookup.GetString(1634086363) + e.GetOperation().ToLower() + StringLookup.GetString(1634086356) + e.GetException().Message, this);
        }

        private void SetComponentsEnabledState()
        {
            // The combo box and Confirm button belong to the local option and are hidden while the
            // server link is chosen.
            WpfUtil.SetVisibility(!this.IsServerLinkChecked(), new UIElement[]
            {
                this.ConnectorComboBox,
                this.ConfirmButton
            });
            // Confirm is usable only when there is a URL to connect to and no session is already
            // open.
            WpfUtil.EnableControls(this.IsServerUrlSpecified() && !this.IsSessionActive(), new UIElement[]
            {
                this.ConfirmButton
            });
            // The connector cannot be changed while a session is open.
            WpfUtil.EnableControls(!this.IsSessionActive(), new UIElement[]
            {
                this.ConnectorComboBox
            });
            WpfUtil.SetVisibility(this.ShowsFileBrowser(), new UIElement[]
            {
                this.Browser,
                this.StatusTextBlock
            });
            // Shows the path box only as a fallback: there is no connected browser and there is a
            // path to show.
            WpfUtil.SetVisibility(!this.ShowsFileBrowser() && !string.IsNullOrEmpty(this.PathBox.Text), new UIElement[]
            {
                this.PathBox
            });
        }

        /// <summary>
        /// Picks the remembered connector name if the registry still has it, otherwise the default
        /// connector's name if that connector is shared, otherwise an empty string. For example, a
        /// remembered name that was deleted from the registry falls through to the default.
        /// </summary>
        private string GetDefaultValue()
        {
            DataConnectorDefinition morphServerDataConnector = new DataConnectorDefinition();
            // Fills a blank definition with the default values for a server connector so that
            // IsShared and Name can be read.
            ConnectorDefaults.ApplyDefaults<MorphServerDataConnector>(morphServerDataConnector, false);
            DataConnectorCollection allDataConnectors = ConnectorRegistry.GetAllDataConnectors();
            if (!string.IsNullOrEmpty(AppServices.GetSettings().ServerConnectorName) && allDataConnectors.FindByKey(AppServices.GetSettings().ServerConnectorName) != null)
            {
                return AppServices.GetSettings().ServerConnectorName;
            }
            if (morphServerDataConnector.IsShared)
            {
                return morphServerDataConnector.Name;
            }
            return string.Empty;
        }

        private async Task ConnectToServerAsync()
        {
            await this.AuthenticateFromStoredCredentialsAsync();
            // Read after the credential reload, which can change the host's server connector.
            this.SetMorphServerDataConnector(this.GetSelectedConnector());
            this.SetComponentsEnabledState();
            this.OnChanged(EventArgs.Empty);
        }

        public MorphServerDataConnector GetSelectedConnector()
        {
            // Stays null if the lookup throws, after the message has been shown.
            MorphServerDataConnector connector = null;
            try
            {
                if (this.LocalRadio.IsChecked.Value)
                {
                    connector = this.ConnectorComboBox.GetDataConnector<MorphServerDataConnector>();
                }
                else
                {
                    connector = ConnectorHostProvider.GetServerDataConnector();
                }
            }
            catch (Exception ex)
            {
                Dialogs.ShowInformation(ex.Message, this);
            }
            return connector;
        }

        private async Task AuthenticateFromDataConnectorAsync()
        {
            MorphServerDataConnector connector = this.GetServerConnector();
            if (connector == null)
            {
                return;
            }
            if (connector.IsShared)
            {
                // Stored before connecting, so that a shared connector is remembered even when the
                // connection fails.
                AppServices.GetSettings().ServerConnectorName = connector.Name;
            }
            try
            {
                // Wait cursor for the connect call. It is cleared on both the success and the
                // failure path.
                Mouse.OverrideCursor = Cursors.Wait;
                await this._morphServerViewModel.ConnectAsync(this.GetServerConnector());
                Mouse.OverrideCursor = null;
                if (!this._morphServerViewModel.IsServerConnected())
                {
                    // A connect that completes without a live connection leaves the browser and
                    // the control state as they were and raises no Changed.
                    return;
                }
                // The browser reuses this control's client and session instead of opening its own.
                FileDialogSettings options = new FileDialogSettings(this.GetServerConnector(), this.GetApiClient(), this.GetApiSession(), true, this._dataConnectors);
                await this.Browser.SetBrowserAsync(options);
                this.SetComponentsEnabledState();
                this.OnChanged(EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                // The state is refreshed even on failure, so the controls match whatever session
                // state the failed attempt left.
                this.SetComponentsEnabledState();
                this.OnChanged(EventArgs.Empty);
                Dialogs.ShowInformation(StringLookup.GetString(1634042829) + ex.Message, this);
            }
        }

        private async Task AuthenticateFromStoredCredentialsAsync()
        {
            try
            {
                // Errors are shown to the user and not rethrown, so callers always continue with
                // the connector lookup.
                await this._morphServerViewModel.AuthenticateFromStoredCredentialsAsync();
            }
            catch (Exception ex)
            {
                Dialogs.ShowInformation(StringLookup.GetString(1634041890) + ex.Message, this);
            }
        }

        public FileBrowserItem GetSelectedItem()
        {
            return this.Browser.GetSelectedItem();
        }

        public File GetSelectedFile()
        {
            return this.Browser.GetSelectedFile();
        }

        public Folder GetSelectedFolder()
        {
            return this.Browser.GetSelectedFolder();
        }

        public string GetPathSeparator()
        {
            // Uses the separator of the browser's current source, so it is only meaningful once
            // SetBrowserAsync has run.
            return this.Browser.GetBrowser().PathSeparator;
        }

        public async Task RefreshFileBrowserAsync()
        {
            await this.Browser.RefreshSelectionAsync();
        }

        public void SetSelectedPath(string path)
        {
            this.Browser.SelectPath(path);
        }

        public bool IsServerLinkChecked()
        {
            // Reads .Value directly, so it assumes the radio's IsChecked is not null.
            return this.ServerLinkRadio.IsChecked.Value;
        }

        private bool IsServerUrlSpecified()
        {
            // The empty or whitespace check lets a connector with a blank URL count as
            // unspecified.
            return this.GetServerConnector() != null && !string.IsNullOrWhiteSpace(this.GetServerConnector().ServerUrl);
        }

        public bool IsSessionActive()
        {
            // Active and connected are separate states of the session: an active session locks the
            // connector choice, while only a connection shows the browser.
            return this._morphServerViewModel.IsActive();
        }

        public bool ShowsFileBrowser()
        {
            return this._morphServerViewModel.IsServerConnected();
        }

        public MorphServerApiClient GetApiClient()
        {
            return this._morphServerViewModel.GetClient();
        }

        public ApiSession GetApiSession()
        {
            return this._morphServerViewModel.GetSession();
        }

        public MorphServerDataConnector GetServerConnector()
        {
            return this._morphServerDataConnector;
        }

        private void SetMorphServerDataConnector(MorphServerDataConnector connector)
        {
            this._morphServerDataConnector = connector;
        }

        protected void OnChanged(EventArgs e)
        {
            // The null-conditional call skips the event when there are no subscribers.
            this.Changed?.Invoke(this, e);
        }

        protected void OnSelectionChanged(EventArgs e)
        {
            this.SelectionChanged?.Invoke(this, e);
        }

        protected void OnObjectChanged(ObjectEventArgs e)
        {
            this.ObjectChanged?.Invoke(this, e);
        }
    }
}
