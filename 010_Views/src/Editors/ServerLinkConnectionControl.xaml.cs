/*
 * Lets a WPF panel choose a server connector, either the server link or a connector picked in a
 * combo box, and opens a pooled session for it. The radio buttons, the combo box and server-link
 * status changes all lead into ConnectAsync. ConnectAsync cancels the current session, resolves
 * the connector again and waits for a session under a one-slot semaphore. InitializeAsync sets up
 * the controls and subscribes to the static StatusChanged event, and Detach unsubscribes.
 * DataConnectorChanged is raised when the connector is reloaded and again when a session arrives
 * or fails.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.MorphServer;
namespace Editors
{
    internal sealed partial class ServerConnectionPanel
    {
        /// <summary>
        /// True only while InitializeAsync is setting up the controls. Every change handler returns
        /// early while it is set, so setting the radio buttons and combo box starts no connects of
        /// their own.
        /// </summary>
        private bool _isInitialized;
        private IPooledSession? _pooledSession;
        private MorphServerDataConnector? _dataConnector;
        /// <summary>
        /// Cancelled and replaced by DisposeCurrentSession, so a connect still waiting for the
        /// semaphore or a session is told to stop when a newer connect begins.
        /// </summary>
        private CancellationTokenSource _initializeAbortSource = new CancellationTokenSource();
        /// <summary>
        /// Lets only one session request run at a time. ConnectAsync releases it in its finally
        /// block.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);

        public ServerConnectionPanel()
        {
            InitializeComponent();
            // No session exists yet, so the status text stays hidden unless it already has text.
            SetVisbilityOfControl();
        }

        /// <summary>
        /// Event fired once the PooledSession to the server is available 
        /// </summary>
        public event EventHandler? DataConnectorChanged;

        /// <summary>
        /// Event call
        /// </summary>
        protected void RaiseDataConnectorChanged(EventArgs e)
        {
            DataConnectorChanged?.Invoke(this, e);
        }
        public async void InitializeAsync()
        {
            _isInitialized = true;
            SetVisbilityOfControl();
            string connectorName = GetDefaultServerConnectorName();
            this.ConnectorComboBox.Initialize("Connect to Server", Global.Project, connectorName, true, true);
            this.ServerLinkStatusIndicator.Initialize();
            // The server link is preselected only when it is connected and the configuration
            // prefers it. Otherwise the direct connection is checked.
            if (ServerLinkManager.Status == ConnectionState.Connected && Global.Configuration.UseServerLinkInDialogs)
            {
                this.ServerLinkRadioButton.IsChecked = true;
            }
            else
            {
                this.DirectConnectionRadio.IsChecked = true;
            }
            // Subscribed after the radio buttons are set, so setting them cannot reach this
            // handler.
            ServerLinkManager.StatusChanged += ServerLinkManagerOnStatusChanged;
            _isInitialized = false;
            SetVisbilityOfControl();
            // One connect is made here because the handlers were muted while the controls were
            // set.
            await ConnectAsync();
        }
        public void Detach()
        {
            // Undoes the subscription made in InitializeAsync. DisposeCurrentSession also cancels
            // any pending connect.
            ServerLinkManager.StatusChanged -= ServerLinkManagerOnStatusChanged;
            this.ServerLinkStatusIndicator.UnsubscribeFromServerLinkManagerEvents();
            DisposeCurrentSession();
        }
        private async void ServerLinkManagerOnStatusChanged(object? o, EventArgs eventArgs)
        {
            if (_isInitialized)
            {
                return;
            }
            await ConnectAsync();
        }
        private async void UseServerLink(object sender, RoutedEventArgs e)
        {
            if (_isInitialized)
            {
                return;
            }
            SetVisbilityOfControl();
            await ConnectAsync();
            // The preference is saved after ConnectAsync returns, whether or not a session was
            // obtained.
            Global.Configuration.UseServerLinkInDialogs = true;
        }
        private async void UseConnector(object sender, RoutedEventArgs e)
        {
            if (_isInitialized)
            {
                return;
            }
            SetVisbilityOfControl();
            await ConnectAsync();
            Global.Configuration.UseServerLinkInDialogs = false;
        }
        private async void OnDataConnectorComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isInitialized)
            {
                return;
            }
            await ConnectAsync();
        }
        private void OnConnectorError(object sender, ConnectorErrorEventArgs e)
        {
            // The message stays visible only while there is no session (see
            // SetVisbilityOfControl).
            this.StatusText.SetMessage(e.GetError(), null);
            SetVisbilityOfControl();
        }
        private void OnConnectorErrorCleared(object sender, EventArgs e)
        {
            this.StatusText.SetMessage(null, null);
            SetVisbilityOfControl();
        }
        private void SetVisbilityOfControl()
        {
            WpfUtil.SetVisibility( !IsServerLinkSelected(), this.ConnectorComboBox );
            // The status text shows only when there is no session and it holds a message, so an
            // old error is hidden once a session exists.
            WpfUtil.SetVisibility( !HasSession() && !string.IsNullOrEmpty(this.StatusText.Text), this.StatusText );
        }
        private void ReloadDataConnector()
        {
            // Cancels any pending connect and clears the session before the connector is swapped.
            DisposeCurrentSession();
            this.DataConnector = GetSelectedConnector();
            SetVisbilityOfControl();
            RaiseDataConnectorChanged(EventArgs.Empty);
        }
        public MorphServerDataConnector? GetSelectedConnector()
        {
            try
            {
                // A direct connection uses the combo box connector as a MorphServerDataConnector,
                // otherwise the server link's connector is used. Any exception is shown to the
                // user and null is returned, so ServerConnectionConstraintsFulfilled then returns
                // false.
                return this.DirectConnectionRadio.IsChecked.Value
                    ? this.ConnectorComboBox.GetDataConnector<MorphServerDataConnector>()
                    : ServerLinkManager.GetServerLinkDataConnector();
            }
            catch (Exception exception)
            {
                DialogHelper.ShowError(exception.Message, this);
                return null;
            }
        }
        private async Task ConnectAsync()
        {
            // Raises DataConnectorChanged with no session yet. A second raise follows when a
            // session arrives or the request fails.
            ReloadDataConnector();
            if (ServerConnectionConstraintsFulfilled())
            {
                // Only shared connectors are stored as the configured name that
                // GetDefaultServerConnectorName reads back.
                if (DataConnector!.IsShared)
                {
                    Global.Configuration.ServerConnectorName = DataConnector.Name;
                }
                try
                {
                    // If a newer connect cancels this token while it waits, the method returns
                    // without releasing, because the semaphore was never acquired.
                    await this._semaphoreSlim.WaitAsync(this._initializeAbortSource.Token);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                try
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    // Cleared so that HasSession reports false while the request is pending.
                    _pooledSession = null;
                    var session = await ServerSessionHub.GetInstance().GetOrOpenSessionAsync( DataConnector, this._initializeAbortSource.Token);
                    _pooledSession = session;
                    Mouse.OverrideCursor = null;
                    if (_pooledSession != null)
                    {
                        SetVisbilityOfControl();
                        RaiseDataConnectorChanged(EventArgs.Empty);
                    }
                }
                catch (OperationCanceledException)
                {
                    // do nothing
                }
                catch (Exception exception)
                {
                    // Any failure other than cancellation is shown in the status text, and
                    // listeners are still told so they can react to the missing session.
                    this.StatusText.SetMessage(exception, null);
                    SetVisbilityOfControl();
                    RaiseDataConnectorChanged(EventArgs.Empty);
                }
                finally
                {
                    // Runs on every exit once the semaphore is held, including cancellation, so
                    // the cursor is reset and the next connect can go ahead.
                    Mouse.OverrideCursor = null;
                    this._semaphoreSlim.Release();
                }
            }
        }

        private void DisposeCurrentSession()
        {
            // The old token stops the pending connect, and the new source supplies the token that
            // the next ConnectAsync waits on.
            this._initializeAbortSource?.Cancel();
            this._initializeAbortSource = new CancellationTokenSource();
            _pooledSession = null;
        }

        public bool IsServerLinkSelected()
        {
            return this.ServerLinkRadioButton.IsChecked.Value;
        }
        private bool ServerConnectionConstraintsFulfilled()
        {
            // A connector with no server URL, or one made only of whitespace, never reaches the
            // session hub.
            if (DataConnector == null)
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(DataConnector.ServerUrl))
            {
                return false;
            }
            return true;
        }

        public bool HasSession()
        {
            return _pooledSession != null;
        }

        public Morph.DataDrivers.ExtendedMorphSdk.ExtendedMorphServerApiClient? GetApiClient()
        {
            return _pooledSession?.ApiClient;
        }

        public Morph.Server.Sdk.Model.ApiSession? GetSession()
        {
            return _pooledSession?.Session;
        }
        /// <summary>
        /// Current <see cref="MorphServerDataConnector"/>
        /// </summary>
        public MorphServerDataConnector? DataConnector
        {
            get
            {
                return this._dataConnector;
            }
            private set
            {
                this._dataConnector = value;
            }
        }

        /// <summary>
        /// Get name of connector used, according to configuration
        /// </summary>
        public static string GetDefaultServerConnectorName()
        {
            // The default definition supplies the fallback when the configured name is empty or
            // not found in the connector collection. The fallback is an empty string unless the
            // default connector is shared.
            DataConnectorDefinition sampleDef = new DataConnectorDefinition();
            ConnectorHelper.ApplyDefaults<MorphServerDataConnector>(sampleDef, false);
            DataConnectorCollection telvoTraConnectors = Morph.DataConnectors.DataConnectorRepositoryManager.SafeGetDataConnectorCollection();
            // Check if connectors have been initialized
            if (string.IsNullOrEmpty(Global.Configuration.ServerConnectorName) ||
                telvoTraConnectors.FindByKey(Global.Configuration.ServerConnectorName) == null)
            {
                // Initialize the value, if there is a connector
                return sampleDef.IsShared ? sampleDef.Name : string.Empty;
            }
            else
            {
                return Global.Configuration.ServerConnectorName;
            }
        }
    }
}
