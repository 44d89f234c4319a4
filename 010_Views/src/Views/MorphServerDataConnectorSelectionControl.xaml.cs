/*
 * A WPF user control lets the user choose between ServerLink and a selected server data connector,
 * then opens a server connection for that choice. InitializeAsync fills the connector combo box,
 * picks the starting radio button and subscribes to ServerLink state changes before it makes the
 * first connection attempt. After that, the radio, combo and ServerLink events each rerun
 * RefreshConnectionAsync. RefreshConnectionAsync resolves the current connector and connects while
 * holding a one-slot semaphore. It records the connected flag and raises ConnectionChanged for
 * every outcome except cancellation. Callers read the result through the getters and unsubscribe
 * with DetachFromEvents.
 */
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.DataConnectors;
using Morph.DataDrivers.MorphServer;
using Morph.Wpf.Common.Utils;
using System.Windows;
using System.Windows.Controls;

namespace Views;

/// <summary>
///Interaction logic for ServerLinkSettingsControl.xaml
/// </summary>
internal sealed partial class ServerLinkSettingsControl : UserControl
{
    #region Events

    /// <summary>
    /// Raised after each refresh that completes, whether it connected, failed or found no
    /// connector, but not when the attempt was cancelled.
    /// </summary>
    public event EventHandler? ConnectionChanged;

    #endregion Events

    /// <summary>
    /// True while InitializeAsync sets the radio buttons and combo box, so the Checked and
    /// SelectionChanged handlers return early instead of starting connection attempts with half-set
    /// state.
    /// </summary>
    private bool isInitializing;

    /// <summary>
    /// Reassigned at the start of every refresh; null in ServerLink mode or when the combo lookup
    /// failed.
    /// </summary>
    private MorphServerDataConnector? morphServerDataConnector;

    /// <summary>
    /// IsConnecting returns this flag. It becomes true only after a connection was obtained, and
    /// every refresh resets it to false first.
    /// </summary>
    private bool isConnected;

    /// <summary>
    /// Its token goes to both the semaphore waits and the connection requests, so cancelling it
    /// ends a pending attempt with OperationCanceledException, which RefreshConnectionAsync
    /// swallows.
    /// </summary>
    private readonly CancellationTokenSource _scannerCts = new();

    // Serialize connection initialization so rapid toggling cannot create concurrent connection tasks.
    private readonly SemaphoreSlim _connInitLock = new(1, 1);

    #region Constructors

    public ServerLinkSettingsControl()
    {
        InitializeComponent();
        // Ensure scalings are sane
        UseLayoutRounding = false;
        // Neither radio button is checked yet, so IsServerLinkSelected gives false and the combo
        // box starts visible.
        UpdateVisibility();
    }

    #endregion Constructors

    #region Public methods

    /// <summary>
    /// Called when the form initializes. Fills the connector list, selects the connection mode and adds handlers.
    /// </summary>
    public async void InitializeAsync()
    {
        isInitializing = true;
        UpdateVisibility();
        // Resolved before the combo is initialized so that the combo can preselect it.
        var connectorName = GetDefaultServerConnectorName();
        dataConnectorComboBox.Initialize(
            ResourceStrings.ResolveString(548646225),
            Morph.Global.Project,
            connectorName,
            true,
            true
        );

        // Initialize the ServerLink indicator
        ServerLinkIndicator.Initialize();

        // Select the server connector
        if (ServerLinkManager.GetConnectionState() == ConnectionState.Connected && Morph.Global.Configuration.UseServerLinkInDialogs)
        {
            // ServerLink is chosen only when it is already connected and the saved preference asks
            // for it. The Checked handler this raises returns early because isInitializing is set.
            RdbUseServerLink.IsChecked = true;
        }
        else
        {
            dataConnectorRadio.IsChecked = true;
        }

        // Subscribed after the mode is set, so a state change during setup cannot trigger a
        // refresh.
        ServerLinkManager.AddConnectionStateChanged(ServerLinkManager_ConnectionStateChanged);
        isInitializing = false;
        UpdateVisibility();
        // The suppressed handlers skipped this attempt, so the first connection is made here.
        await RefreshConnectionAsync();
    }

    /// <summary>
    ///Unsubscribes from the ServerLink events
    /// </summary>
    public void DetachFromEvents()
    {
        ServerLinkManager.RemoveConnectionStateChanged(ServerLinkManager_ConnectionStateChanged);
        ServerLinkIndicator.UnsubscribeFromServerLinkManagerEvents();
    }

    /// <summary>
    /// Gets the server connection either through ServerLink or through the selected server data connector
    /// </summary>
    public async Task<IServerConnection> GetServerConnectionAsync()
    {
        if (IsServerLinkSelected())
        {
            // The ServerLink branch ignores morphServerDataConnector entirely.
            return await ServerConnections.GetConnectionAsync(_scannerCts.Token);
        }
        if (morphServerDataConnector is null)
            throw new InvalidOperationException("MorphServerDataConnector is not initialized.");
        return await ServerConnections.GetConnectionFromConnectorAsync(morphServerDataConnector, _scannerCts.Token);
    }

    /// <summary>
    ///Gets a value indicating whether ServerLink is selected in this form.
    /// </summary>
    public bool IsServerLinkSelected()
    {
        return RdbUseServerLink.IsChecked.GetValueOrDefault();
    }

    public string GetServerUrl()
    {
        if (!IsServerLinkSelected())
        {
            // Precondition: only valid in data connector mode after a refresh has resolved a
            // connector.
            return morphServerDataConnector!.ServerUrl;
        }
        return ServerLinkManager.GetSelectedServerLink().ServerUrl;
    }

    public bool IsConnecting()
    {
        return isConnected;
    }

    public FileOriginService.ServerContext GetServerLinkTarget()
    {
        if (!IsServerLinkSelected())
        {
            return FileOriginService.ServerContext.FromDataConnector(morphServerDataConnector);
        }
        return FileOriginService.ServerContext.FromServerLink(ServerLinkManager.GetSelectedServerLink());
    }

    public DataConnectorDefinition GetServerConnectorDefinition()
    {
        if (!IsServerLinkSelected())
        {
            return new DataConnectorDefinition(
                morphServerDataConnector!.Name,
                morphServerDataConnector.IsShared,
                DataConnectorDefinitionType.List
            );
        }
        // A connector definition exists only in data connector mode, so ServerLink mode throws.
        throw new InvalidOperationException(ResourceStrings.ResolveString(548527595));
    }

    #endregion Public methods

    protected void OnConnectionChanged(EventArgs e)
    {
        ConnectionChanged?.Invoke(this, e);
    }

    /// <summary>
    /// Tries to initialize the server data connector and to connect to the server.
    /// </summary>
    private async Task RefreshConnectionAsync()
    {
        morphServerDataConnector = GetMorphServerDataConnector();

        UpdateVisibility();

        // Cleared before any await, so the UI reads not connected for the whole attempt.
        SetIsConnected(false);

        // Data connector mode with no usable connector makes no attempt. It still takes the lock
        // so its event cannot interleave with a running attempt.
        if (!IsServerLinkSelected() && morphServerDataConnector == null)
        {
            await _connInitLock.WaitAsync(_scannerCts.Token);
            try
            {
                SetIsConnected(false);
                UpdateVisibility();
                OnConnectionChanged(EventArgs.Empty);
            }
            finally
            {
                _connInitLock.Release();
            }
            return;
        }
        // Only shared connectors are remembered; GetDefaultServerConnectorName prefers this name
        // the next time.
        if (morphServerDataConnector?.IsShared ?? false)
        {
            // Save the name of the connector so the user won't have to go through that again
            Morph.Global.Configuration.ServerConnectorName = morphServerDataConnector.Name;
        }

        // Serialize the entire init process so rapid toggling can't overlap connection attempts
        await _connInitLock.WaitAsync(_scannerCts.Token);
        try
        {
            using (BusyCursorScope.Begin())
            {
                // The connection itself is discarded here. The call only establishes that one can
                // be obtained, with a busy cursor shown while it waits.
                await GetServerConnectionAsync();
            }
            SetIsConnected(true);

            UpdateVisibility();
            OnConnectionChanged(EventArgs.Empty);
        }
        catch (OperationCanceledException)
        {
            // swallowed; no UI thrash
        }
        catch (Exception ex)
        {
            // The failure shows in the error panel, which UpdateVisibility reveals because
            // isConnected is now false.
            errorPanel.ShowError(ex, null, string.Empty);
            SetIsConnected(false);
            UpdateVisibility();
            OnConnectionChanged(EventArgs.Empty);
        }
        finally
        {
            _connInitLock.Release();
        }
    }

    private void SetIsConnected(bool value)
    {
        isConnected = value;
    }

    private async void ServerLinkManager_ConnectionStateChanged(object? sender, EventArgs e)
    {
        if (isInitializing)
            return;
        await RefreshConnectionAsync();
    }

    private async void RdbUseServerLink_Checked(object sender, RoutedEventArgs e)
    {
        if (isInitializing)
            return;
        UpdateVisibility();
        await RefreshConnectionAsync();
        // Written after the refresh, so the next InitializeAsync reopens in this mode if
        // ServerLink is connected.
        Morph.Global.Configuration.UseServerLinkInDialogs = true;
    }

    private async void DataConnectorRadio_Checked(object sender, RoutedEventArgs e)
    {
        if (isInitializing)
            return;
        UpdateVisibility();
        await RefreshConnectionAsync();
        Morph.Global.Configuration.UseServerLinkInDialogs = false;
    }

    private async void DataConnectorComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (isInitializing)
            return;
        await RefreshConnectionAsync();
    }

    private void DataConnectorComboBox_ErrorOccurred(object sender, ExceptionEventArgs e)
    {
        errorPanel.ShowError(e.GetException(), null, string.Empty);
        UpdateVisibility();
    }

    private void DataConnectorComboBox_ErrorCleared(object sender, EventArgs e)
    {
        // Passing null clears the panel, so HasMessage turns false and UpdateVisibility hides it.
        errorPanel.ShowError(null, null, string.Empty);
        UpdateVisibility();
    }

    /// <summary>
    /// Toggles controls visibility (but doesn't change the values by which the selected mode is deduced)
    /// </summary>
    private void UpdateVisibility()
    {
        // The error panel shows only when not connected and holding a message. For example, after
        // a failed attempt isConnected is false and the message is present, so it appears.
        WpfUtil.SetVisibility(!IsServerLinkSelected(), [dataConnectorComboBox]);
        WpfUtil.SetVisibility(!IsConnecting() && errorPanel.HasMessage(), [errorPanel]);
    }

    private MorphServerDataConnector? GetMorphServerDataConnector()
    {
        try
        {
            // Reads the data connector radio instead of negating ServerLink, so with neither radio
            // checked the result is null.
            var useDataConnectorChecked = dataConnectorRadio.IsChecked.GetValueOrDefault();
            if (useDataConnectorChecked)
            {
                return dataConnectorComboBox.GetDataConnector<MorphServerDataConnector>();
            }
            else
                return null;
        }
        catch (Exception ex)
        {
            // Lookup errors open a dialog and return null, which RefreshConnectionAsync treats as
            // no connector.
            MessageDialogs.ShowError(ex.Message, this);
            return null;
        }
    }

    private static string GetDefaultServerConnectorName()
    {
        var definition = new DataConnectorDefinition();
        ConnectorSelection.AutoSelectConnector<MorphServerDataConnector>(definition, false);
        var collection = DataConnectorRepositoryManager.SafeGetDataConnectorCollection();
        // The saved name wins when it is non-empty and still present in the repository. Otherwise
        // the auto-selected definition is used if it is shared, else an empty string. For example,
        // if the saved name was deleted and the auto-selected connector is not shared, the result
        // is empty.
        if (string.IsNullOrEmpty(Morph.Global.Configuration.ServerConnectorName)
            || collection.FindByKey(Morph.Global.Configuration.ServerConnectorName) == null)
        {
            if (!definition.IsShared)
            {
                return string.Empty;
            }
            return definition.Name;
        }
        return Morph.Global.Configuration.ServerConnectorName;
    }
}
