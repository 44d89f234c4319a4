/*
 * Lets the user reach a Morph server either directly through a connector picked in the combo box
 * or through the server link, resolves a MorphServerDataConnector for that choice, and opens a
 * pooled session for it. InitializeAsync must run after construction: it sets up the child
 * controls, picks the starting radio button, subscribes to server session changes and then runs
 * the first update, while DetachAsync removes those subscriptions and cancels pending work. Radio
 * changes, combo selections and server session changes all go through
 * UpdateMorphServerDataConnectorAsync, which cancels earlier work, reloads the connector and opens
 * a session under a one-slot semaphore. ConnectionChanged fires as the connector or session
 * changes, and RefreshUserControlControl recomputes the visibility of the combo box and error box
 * from that state.
 */
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataConnectors;
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.DataDrivers.MorphServer;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static Morph.Global;

namespace App.Icons
{
    internal sealed partial class ServerConnectorSelectandViewSessionControl : UserControl
    {
        /// <summary>
        /// True while InitializeAsync sets up child controls, so the Checked and SelectionChanged
        /// handlers raised by that setup return early instead of each starting an update.
        /// </summary>
        bool _initialising = false;

        /// <summary>
        /// Null until a session opens, and cleared on every reload so that IsSessionOpen describes
        /// only the current connector.
        /// </summary>
        IPooledSession _currentSession;

        MorphServerDataConnector _currentServerDataConnector;

        public event EventHandler ConnectionChanged;

        /// <summary>
        /// Cancelled and replaced on every cancel, so only the most recent update holds an
        /// uncancelled token.
        /// </summary>
        CancellationTokenSource _serverConnectorSessionCTS = new CancellationTokenSource();

        /// <summary>
        /// A single slot means only one session open runs at a time; IsConnectBusy reads a count of
        /// 0 as an open in progress.
        /// </summary>
        readonly SemaphoreSlim _sessionOpenLock = new(1, 1);

        #region Constructors

        public ServerConnectorSelectandViewSessionControl()
        {
            InitializeComponent();

            RefreshUserControlControl();
        }


        public async void InitializeAsync()
        {
            _initialising = true;

            RefreshUserControlControl();

            string serverConnectorName = GetDefaultConnectorName();

            ConnectorComboBox.Initialize(DataFlowDirection.In, Project, serverConnectorName, true, true);

            ServerLinkIndicator.Initialize();

            // The server link is preselected only when it is connected and the stored preference
            // asks for it; otherwise direct mode is used.
            if (ServerLinkManager.GetStatus() == ServerLinkState.Connected && Configuration.UseServerLinkInDialogs)
            {
                ServerLinkRadio.IsChecked = true;
            }
            else
            {
                DirectRadio.IsChecked = true;
            }

            ServerLinkManager.SubscribeServerSessionChanged(ServerLinkManager_ServerSessionChanged);

            _initialising = false;

            RefreshUserControlControl();

            // Runs once, after _initialising is cleared, so the first session open uses the final
            // radio and combo state.
            await UpdateMorphServerDataConnectorAsync();
        }

        public async void DetachAsync()
        {
            ServerLinkManager.UnsubscribeServerSessionChanged(ServerLinkManager_ServerSessionChanged);

            ServerLinkIndicator.UnsubscribeFromServerLinkManagerEvents();
            await CancelUpdateMorphServerDataConnectorAsync();
        }

        /// <summary>
        /// Returns the stored connector name when it names an entry in the collection; otherwise it
        /// returns the system definition's name if that definition is shared, or an empty string.
        /// </summary>
        public static string GetDefaultConnectorName()
        {
            DataConnectorDefinition dataConnectorDefinition = new();
            DataConnectorRegistry.UpdateSystemType<MorphServerDataConnector>(dataConnectorDefinition, false);

            DataConnectorCollection dataConnectorCollection = DataConnectorRepositoryManager.SafeGetDataConnectorCollection();

            if (String.IsNullOrEmpty(Configuration.ServerConnectorName) || dataConnectorCollection.FindByKey(Configuration.ServerConnectorName) == null)
            {
                if (dataConnectorDefinition.IsShared)
                {
                    return dataConnectorDefinition.Name;
                }

                return String.Empty;
            }

            return Configuration.ServerConnectorName;
        }

        #endregion

        #region UI events

        private void RefreshUserControlControl()
        {
            // The connector picker shows only in direct mode and only while no session open holds
            // the lock.
            WpfUtil.SetVisibility((!IsServerLinkSelected() && !IsConnectBusy()), ConnectorComboBox);
            // The error box shows only when no session is open and it has text to show.
            WpfUtil.SetVisibility((!IsSessionOpen() && !String.IsNullOrEmpty(ErrorBox.Text)), ErrorBox);
        }

        async void ServerLinkManager_ServerSessionChanged(object sender, EventArgs e)
        {
            if (_initialising)
            {
                return;
            }

            await UpdateMorphServerDataConnectorAsync();
        }

        #endregion


        /// <summary>
        /// Any exception is shown as a warning and null is returned; IsConnectionReady treats a
        /// null connector as not ready.
        /// </summary>
        public MorphServerDataConnector ResolveDataConnector()
        {
            try
            {
                if (DirectRadio.IsChecked.Value)
                {
                    return ConnectorComboBox.GetDataConnector<MorphServerDataConnector>();
                }
                else
                {
                    return ServerLinkManager.CreateServerLinkMorphServerDataConnector();
                }
            }
            catch (Exception ex)
            {
                ErrorReporter.ShowWarning(ex.Message, this);
            }

            return null;
        }

        private async Task ReloadConnectorAsync()
        {
            // Cancels first, so an open still running for the previous connector sees its token
            // cancelled before the connector is swapped.
            await CancelUpdateMorphServerDataConnectorAsync();

            SetMorphServerDataConnector(ResolveDataConnector());
            _currentSession = null;

            RefreshUserControlControl();
            OnConnectionChanged(EventArgs.Empty);
        }

        private async Task UpdateMorphServerDataConnectorAsync()
        {
            await ReloadConnectorAsync();

            // False for a null connector or a blank ServerUrl; the session then stays null after
            // the reload and nothing is opened.
            if (IsConnectionReady())
            {
                // Only shared connectors are saved as the default name, which
                // GetDefaultConnectorName reads back on the next start.
                if (_currentServerDataConnector.IsShared)
                {
                    Configuration.ServerConnectorName = _currentServerDataConnector.Name;
                }

                try
                {
                    // Waits for any earlier open to finish; if a newer update cancels this token
                    // during the wait, it returns without touching state or the lock.
                    await _sessionOpenLock.WaitAsync(_serverConnectorSessionCTS.Token);
                }
                catch (OperationCanceledException)
                {
                    return;
                }

                try
                {
                    try
                    {
                        Mouse.OverrideCursor = Cursors.Wait;

                        _currentSession = null;

                        // Reuses a pooled session for this connector or opens a new one; a cancel
                        // from a newer update surfaces here as OperationCanceledException.
                        IPooledSession session = await SessionPoolProvider.GetInstance().GetOrOpenSessionAsync(GetCurrentConnector(), _serverConnectorSessionCTS.Token);
                        _currentSession = session;

                        Mouse.OverrideCursor = null;

                        if (_currentSession != null)
                        {
                            RefreshUserControlControl();
                            OnConnectionChanged(EventArgs.Empty);
                        }

                    }
                    catch (OperationCanceledException)
                    {
                        // A cancelled open leaves the shared state to the newer update that
                        // cancelled it; the finally block still frees the lock.
                        return;
                    }
                    catch (Exception ex)
                    {
                        // Other failures go to the error box while the session stays null, so the
                        // refresh below makes the box visible.
                        ErrorBox.Initialize(ex, null);

                        RefreshUserControlControl();
                        OnConnectionChanged(EventArgs.Empty);
                    }
                }
                finally
                {
                    // Runs on every path, including the cancellation return, so the cursor is
                    // reset and the next waiting update can take the lock.
                    Mouse.OverrideCursor = null;
                    _sessionOpenLock.Release();
                    RefreshUserControlControl();
                }
            }
        }

        /// <summary>
        /// Does its work synchronously and returns a completed task, so awaiting it never yields.
        /// </summary>
        private Task CancelUpdateMorphServerDataConnectorAsync()
        {
            _serverConnectorSessionCTS?.Cancel();
            _serverConnectorSessionCTS = new CancellationTokenSource();

            return Task.CompletedTask;
        }

        private async void ServerLinkRadio_Checked(object sender, RoutedEventArgs e)
        {
            if (_initialising)
            {
                return;
            }

            RefreshUserControlControl();

            await UpdateMorphServerDataConnectorAsync();

            // The preference is saved only after the update completes.
            Configuration.UseServerLinkInDialogs = true;
        }

        private async void DirectRadio_Checked(object sender, RoutedEventArgs e)
        {
            if (_initialising)
            {
                return;
            }

            RefreshUserControlControl();

            await UpdateMorphServerDataConnectorAsync();

            Configuration.UseServerLinkInDialogs = false;
        }

        private async void ConnectorComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_initialising)
            {
                return;
            }

            await UpdateMorphServerDataConnectorAsync();
        }

        private void ErrorBox_ErrorOccurred(object sender, ErrorEventArgs e)
        {
            // Shows the exception raised by the error box itself, then refreshes visibility.
            ErrorBox.Initialize(e.GetException(), null);
            RefreshUserControlControl();
        }

        private void ErrorBox_ErrorCleared(object sender, EventArgs e)
        {
            ErrorBox.Initialize(null, null);
            RefreshUserControlControl();
        }

        public bool IsServerLinkSelected()
        {
            return ServerLinkRadio.IsChecked.Value;
        }

        private bool IsConnectionReady()
        {
            return GetCurrentConnector() != null && !String.IsNullOrWhiteSpace(GetCurrentConnector().ServerUrl);
        }

        public bool IsConnectBusy()
        {
            return _sessionOpenLock.CurrentCount == 0;
        }

        public bool IsSessionOpen()
        {
            return _currentSession != null;
        }

        public ExtendedMorphServerApiClient GetApiClient()
        {
            return _currentSession?.ApiClient;
        }

        public Morph.Server.Sdk.Model.ApiSession GetSession()
        {
            return _currentSession?.Session;
        }

        public MorphServerDataConnector GetCurrentConnector()
        {
            return _currentServerDataConnector;
        }

        private void SetMorphServerDataConnector(MorphServerDataConnector value)
        {
            _currentServerDataConnector = value;
        }

        protected void OnConnectionChanged(EventArgs e)
        {
            // Raises the event with this control as sender; nothing happens when there are no
            // subscribers.
            ConnectionChanged?.Invoke(this, e);
        }
    }
}
