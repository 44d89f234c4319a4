/*
 * Backs a WPF dialog that edits a server link's host, port, HTTPS flag, label and spaces, and also
 * hosts the login, data-connector repository and licensing controls. Setting ServerLink copies the
 * link into the controls, refreshes the login status through a session-info cache, and starts
 * loading spaces. ShowSpaces asks the server for its space list; a forbidden response switches the
 * control to forbidden mode, where ShowSpacesForbidden checks only the link's own spaces. That
 * mode flag decides which of the two space controls Validate, Apply and HasChanges read. Each
 * background operation cancels the earlier token source of its kind before starting, and Cancel
 * stops all three kinds.
 */
using Morph.CSContracts.Localization;
using Morph.CSContracts.Logging;
using Morph.CSContracts.ServerLink;
using Morph.CSContracts.Util;
using Morph.DataConnectors;
using Morph.Licensing;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Model;
using Morph.Wpf.Common.Utils;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Views;
using LicenseInfo = Morph.Licensing.LicenseInfo;
using ServerCredentialsContainer = Morph.DataDrivers.MorphServer.ServerCredentialsContainer;
using ServerSessionInfo = Morph.DataDrivers.MorphServer.ServerSessionInfo;

namespace Morph.ServerLink;

/// <summary>
/// Dialog to edit a <see cref="CSContracts.ServerLink.ServerLink"/>
/// </summary>
internal partial class ServerLinkControl
{
    #region  Private fields

    /// <summary>
    /// Link being edited. When it is null, ShowProperties only updates control availability, Apply
    /// returns false and HasChanges is false.
    /// </summary>
    private CSContracts.ServerLink.ServerLink _serverLink;

    /// <summary>
    /// True after the server refused to list spaces. It selects ctlSpacesForbidden over ctlSpaces
    /// in Validate, Apply, HasChanges and connect/disconnect. ShowSpaces resets it at the start of
    /// every load.
    /// </summary>
    private bool _forbiddenMode;

    /// <summary>
    /// Set while a spaces request runs. SetAvailabilityOfControls then disables the refresh button
    /// and both space controls, and each finally block clears it.
    /// </summary>
    private bool _isUpdatingSpaces;

    /// <summary>
    /// Shared by ShowSpaces, ShowSpacesForbidden, CheckSpaceForbidden and the version check.
    /// Starting any of them cancels whatever spaces request is still pending, so only the latest
    /// result is applied.
    /// </summary>
    private CancellationTokenSource _ctsSpaces;
    private CancellationTokenSource _ctsLicense;

    /// <summary>
    /// Created up front so Cancel has something to cancel before the first session query.
    /// ShowSessionInfoAsync replaces it on every call.
    /// </summary>
    private CancellationTokenSource _ctsSessionState = new CancellationTokenSource();

    /// <summary>
    /// One slot, so a second ConnectToServer waits until the first has released it in its finally
    /// block.
    /// </summary>
    private readonly SemaphoreSlim _connectToServerSemaphore = new(1, 1);

    /// <summary>
    /// Placeholder whose loader always throws. The constructor replaces it through
    /// InitializeSessionStateMonitor, so this loader failing means the cache was used before that
    /// replacement.
    /// </summary>
    private AsyncCached<ServerIdentifier, ServerSessionInfo> _cachedSessionInfo = new(
        () => ServerIdentifier.None,
        static (_, _) => Task.FromException<ServerSessionInfo>(
            new InvalidOperationException("Invalid call to _cachedSessionInfo.initializer")));

    /// <summary>
    /// SanitizeHost reads its named group "host" to pull a hostname out of pasted text.
    /// </summary>
    private readonly Regex _extractHostnameRegex = new(
        Consts.RegEx.MatchHostname);

    /// <summary>
    /// Used only by IsHostnameValid during Validate.
    /// </summary>
    private readonly Regex _hostnameValidationRegex = new(
        Consts.RegEx.HostnameValidation);
    #endregion Private fields

    public ServerLinkControl()
    {
        // Must run first: the session monitor's key function and the space callback read named
        // controls that InitializeComponent creates.
        InitializeComponent();
        InitializeSessionStateMonitor();

        // Forbidden mode cannot list spaces, so the control asks this callback to check one space
        // at a time against the server.
        ctlSpacesForbidden.CheckSpaceCallback = CheckSpaceForbidden;
    }

    #region Public methods, properties and events

    /// <summary>
    /// Puts the dialog in the state that the properties of the <see paramref="serverLink"/>
    /// display.
    /// </summary>
    public async void ShowProperties()
    {
        // Without a link there is nothing to copy or query.
        if (_serverLink != null)
        {
            Host = _serverLink.Host;
            UseHttps = _serverLink.UseHttps;
            Port = _serverLink.Port;
            Label = _serverLink.Label;

            // Login status is refreshed before spaces start loading. Its boolean result is ignored
            // because failures are shown in lblSessionError.
            await ShowSessionInfoAsync();
            // Fire-and-forget: ShowSpaces is async void and handles its own errors and control
            // availability.
            ShowSpaces();
        }
        else
        {
            SetAvailabilityOfControls();
        }
    }

    /// <summary>
    /// Stores the content of the dialog into the <see paramref="serverLink"/> object
    /// </summary>
    public bool Apply()
    {
        // Validate also checks the active space control, so invalid spaces block the whole apply.
        if (_serverLink != null && Validate())
        {
            _serverLink.Host = Host;
            _serverLink.UseHttps = UseHttps;
            _serverLink.Port = Port;
            _serverLink.Label = Label;
            // Taken from whichever space control the forbidden flag says is active.
            _serverLink.Spaces = _forbiddenMode ? ctlSpacesForbidden.Spaces : ctlSpaces.Spaces;

            return true;
        }

        return false;
    }

    /// <summary>
    /// No changes should be applied
    /// </summary>
    public void Cancel()
    {
        // Pending operations catch OperationCanceledException and return without touching the UI.
        _ctsSpaces?.Cancel();
        _ctsLicense?.Cancel();
        _ctsSessionState?.Cancel();
    }

    /// <summary>
    /// Validates the current state of the dialog.
    /// </summary>
    public bool Validate(bool withSpaces = true)
    {
        // Checks stop at the first failure, so later controls are not validated or focused.
        if (!txtHost.ValidateInput(Localizer.Localize("Host"), false, null, false))
            return false;

        // Validated against the raw box text, not the trimmed Host value.
        if (!IsHostnameValid(txtHost.Text))
        {
            MessageDialogs.ShowError(Localizer.Localize("MorphServerHostIsInvalid"), this);
            txtHost.Focus();
            return false;
        }

        if (!numPort.Validate(Localizer.Localize("PortNumber"), null))
            return false;

        // Connect and refresh pass false, because the space list may not be loaded yet.
        if (withSpaces)
        {
            if (!_forbiddenMode)
            {
                if (!ctlSpaces.Validate())
                    return false;
            }
            else
            {
                if (!ctlSpacesForbidden.Validate())
                    return false;
            }
        }

        return true;
    }

    private void SetAvailabilityOfControls()
    {
        // First pass enables or disables all three controls from the busy flag alone.
        WpfUtil.EnableControls(
            enable: !_isUpdatingSpaces,
            btnRefreshSpaces, ctlSpacesForbidden, ctlSpaces);

        // Second pass narrows the refresh button and overrides the first pass for it. For example,
        // Host "  " or Port 0 keeps it disabled even when idle.
        WpfUtil.EnableControls(
            enable: !_isUpdatingSpaces &&
                    !string.IsNullOrWhiteSpace(Host) && Port > 0,
            btnRefreshSpaces);

        SetAvailabilityOfLicensingControls();
        SetAvailabilityOfConnectorsControls();
    }

    private ClientConfiguration CreateMorphClientConfiguration()
    {
        // The certificate fingerprint is pinned only when invalid certificates are allowed;
        // otherwise it is null. Reads the ServerLink property, so a link must be set.
        string expectedCertFingerprint = ServerLink.AllowInvalidSslCertificate
            ? ServerLink.CertificateFingerprint
            : null;

        // The URL comes from the current control values, so unsaved edits are used for the
        // request.
        return ServerLinkManager.CreateClientConfiguration(
            CSContracts.ServerLink.ServerLink.GetServerUrl(Host, Port, UseHttps),
            expectedCertFingerprint);
    }

    #endregion

    #region UI event handlers
    /// <summary>
    /// Any change to host, port or HTTPS re-evaluates the refresh button.
    /// </summary>
    private void txtHost_TextChanged(object sender, TextChangedEventArgs e)
    {
        SetAvailabilityOfControls();
    }

    private void txtHost_LostFocus(object sender, RoutedEventArgs e)
    {
        // Replaces the text on leaving the box, which raises TextChanged again.
        txtHost.Text = SanitizeHost(txtHost.Text);
    }

    private void numPort_TextChanged(object sender, TextChangedEventArgs e)
    {
        SetAvailabilityOfControls();
    }

    private void chkUseHttps_CheckedUnchecked(object sender, RoutedEventArgs e)
    {
        SetAvailabilityOfControls();
    }
    #endregion UI event handlers

    #region Private methods

    private void btnConfigureSsl_Click(object sender, RoutedEventArgs e)
    {
        // The SSL dialog edits _serverLink directly, without going through Apply.
        SslCertificateDialog.EditServerLink(
            _serverLink, Window.GetWindow(this));
    }

    /// <summary>
    /// Gets / sets the hostname control 
    /// </summary>
    public string Host
    {
        // Trimmed, so surrounding spaces do not count as a change in HasChanges.
        get => txtHost.Text.Trim();
        set => txtHost.Text = value;
    }

    /// <summary>
    ///  Gets / sets the useHttps control
    /// </summary>
    public bool UseHttps
    {
        // The ! operator assumes the checkbox never enters the indeterminate state.
        get => chkUseHttps.IsChecked!.Value;
        set => chkUseHttps.IsChecked = value;
    }

    /// <summary>
    /// Gets / sets the control for the connection port
    /// </summary>
    public int Port
    {
        // A result of zero or less keeps refresh disabled and makes ShowSpaces skip the server.
        get => Convert.ToInt32(numPort.Value);
        set => numPort.Value = value;
    }

    /// <summary>
    /// Gets / sets the control for the Label
    /// </summary>
    public string Label
    {
        // Trimmed like Host, for the same HasChanges comparison.
        get => txtLabel.Text.Trim();
        set => txtLabel.Text = value;
    }

    /// <summary>
    /// Gets the Data Spaces
    /// </summary>
    public ServerSpaceCollection Spaces => ctlSpaces.Spaces;

    /// <summary>
    /// Gets if any changes exists in the dialog
    /// </summary>
    public bool HasChanges =>
        _serverLink != null &&
        (Host != _serverLink.Host ||
         Port != _serverLink.Port ||
         UseHttps != _serverLink.UseHttps ||
         Label != _serverLink.Label
         || (_forbiddenMode
         ? ctlSpacesForbidden.HasChanges
         : ctlSpaces.HasChanges));

    /// <summary>
    /// Gets if the dialog has any error
    /// </summary>
    public bool HasError => lblMessage.HasText();

    /// <summary>
    /// Gets / sets the <see cref="CSContracts.ServerLink.ServerLink"/> object currently edited by the
    /// dialog
    /// </summary>
    public CSContracts.ServerLink.ServerLink ServerLink
    {
        // Returns the stored field unchanged, so it is null until a link is assigned.
        get => _serverLink; 
        set
        {
            // The setter returns as soon as ShowProperties starts; loading continues
            // asynchronously.
            _serverLink = value;
            ShowProperties();
        }
    }

    private async void btnConnectToServer_Click(object sender, RoutedEventArgs e)
    {
        // Awaiting inside the handler keeps exceptions within ConnectToServer's own catch.
        await ConnectToServer();
    }

    private async void btnDisconnectFromServer_Click(object sender, RoutedEventArgs e)
    {
        await DisconnectFromServer();
    }
    #endregion Private methods

    #region Service login handling

    /// <summary>
    /// Initializes the sub system for automatic login-status handling
    /// </summary>
    private void InitializeSessionStateMonitor()
    {
        // Key function and loader: GetCurrentServerId builds the key from the current controls,
        // and GetCurrentUserInfo loads session info for that key.
        _cachedSessionInfo = new AsyncCached<ServerIdentifier, ServerSessionInfo>(
            GetCurrentServerId, GetCurrentUserInfo);
    }

    /// <summary>
    /// Called from the auto load thread to get the currently accessed <see cref="ServerIdentifier"/>
    /// </summary>
    private ServerIdentifier GetCurrentServerId()
    {
        // Applies the same fingerprint rule as CreateMorphClientConfiguration, so the identifier
        // matches the client configuration.
        return ServerIdentifier.FromHostPortCert(
            Host, Port, UseHttps, ServerLink.AllowInvalidSslCertificate
                ? ServerLink.CertificateFingerprint
                : null);
    }

    /// <summary>
    /// Called from the auto load thread to get the current user info
    /// </summary>
    private static async Task<ServerSessionInfo> GetCurrentUserInfo(
        ServerIdentifier serverId, CancellationToken token)
    {
        // Stays null for ServerIdentifier.None, in which case no repository or server call is
        // made.
        ServerSessionInfo currentUserInfo = null;
        if (!serverId.IsNone)
        {
            var session = await ServerConnections.GetSessionRepository()
                .GetCurrentPersistedSession(serverId, token);

            // Stops between the two awaits if a newer query cancelled this one.
            token.ThrowIfCancellationRequested();

            currentUserInfo = await ServerConnections.GetServerSessionInfoAsync(
                session, serverId, token);
        }

        return currentUserInfo;
    }

    /// <summary>
    /// Queries the server for currently access server session and update the status field to
    /// reflect the users login state. 
    /// </summary>
    /// <returns>True if control is connected to the server; False otherwise.</returns>
    private async Task<bool> ShowSessionInfoAsync()
    {
        // Clears and hides the previous error before the new query.
        lblSessionError.ShowError(null, null, string.Empty);
        WpfUtil.SetVisibility(false, lblSessionError);

        try
        {
            // Cancelling the earlier query makes it return false without changing the UI, so a
            // slow old answer cannot overwrite this one.
            _ctsSessionState?.Cancel();
            _ctsSessionState = new CancellationTokenSource();

            var sessionInfo = await _cachedSessionInfo.GetValueAsync(
                _ctsSessionState.Token);

            // A null result, as for ServerIdentifier.None, counts as not connected.
            bool isConnectedToServer = sessionInfo?.IsRealUser == true;
            if (isConnectedToServer)
                lblConnectedAs.Text = $"[{sessionInfo.UserName}]";

            // Connected shows the user name and the disconnect button; otherwise only the connect
            // button is shown.
            WpfUtil.SetVisibility(isConnectedToServer, lblConnectedAs, btnDisconnect);
            WpfUtil.SetVisibility(!isConnectedToServer, btnConnectToServer);

            // A session flagged as wrong shows the activity message even while connected.
            if (sessionInfo?.IsWrongSession == true)
            {
                lblSessionError.Text = nameof(Properties.Resources.MorphServerSessionActivityMessage);
                WpfUtil.SetVisibility(true, lblSessionError);
            }
            else
                WpfUtil.SetVisibility(false, lblSessionError);

            // True means the query finished, whether or not a real user is logged in. False comes
            // only from cancellation or an error.
            return true;
        }
        catch (OperationCanceledException)
        {
            return false;
        }
        catch (Exception ex)
        {
            // Other failures are logged, the error is shown, and the UI is set back to the
            // disconnected layout.
            Loggers.Network.Error(ex, "ShowLogonStateInfoAsync");

            lblSessionError.ShowError(ex, null, nameof(Properties.Resources.MorphServerError));
            WpfUtil.SetVisibility(
                true, lblSessionError, btnConnectToServer);

            WpfUtil.SetVisibility(
                false, lblConnectedAs, btnDisconnect);

            return false;
        }
    }

    #endregion

    #region Login handling

    private async Task ConnectToServer()
    {
        // Only host and port are checked; spaces play no part in logging in.
        if (!Validate(withSpaces: false))
            return;

        // Disabled before waiting on the semaphore; the finally block re-enables it.
        btnConnectToServer.IsEnabled = false;

        // ReSharper disable once MethodSupportsCancellation
        await _connectToServerSemaphore.WaitAsync();
        try
        {
            // Stores the current space selection in the link, so the ShowSpaces call afterwards
            // keeps it as the spaces to display.
            _serverLink.Spaces = _forbiddenMode
                ? ctlSpacesForbidden.Spaces
                : ctlSpaces.Spaces;

            // Built from the controls, so it can differ from the values saved in the link.
            var serverId = GetCurrentServerId();
            // Returns false when the user aborts. The return inside try still runs finally and
            // releases the semaphore.
            if (!ConnectToServerDialog.ShowDialog(
                    out ServerCredentialsContainer credentials, out ApiSession session, serverId,
                    Window.GetWindow(this)))
            {
                return;
            }

            // No credentials, or an anonymous session, removes any stored session instead of
            // saving one. A null session does not match the property pattern.
            if (credentials.Type == ServerCredentialsContainer.CredentialType.None ||
                session is { IsAnonymous: true })
            {
                // no session to persist
                ServerConnections.GetSessionRepository().DeletePersistedSession(serverId);
                Loggers.Persistence.Information(
                    "No session credentials available for {Id}", serverId);
            }
            else
            {
                // CancellationToken.None keeps Cancel from interrupting the persist step.
                await ServerConnections.GetSessionRepository().PersistSessionAsync(
                    session, serverId, CancellationToken.None);

                Loggers.Persistence.Information(
                    "Persisted current login session for {Id}", serverId);
            }

            // Credentials are saved in both branches, including the no-credentials case.
            Global.CredentialVault.SaveServerCredentials(
                serverId, credentials);

            // Invalidated so the next status query loads fresh data instead of reusing the old
            // entry for the same server id.
            _cachedSessionInfo.Invalidate();

            // Reconnect first, then refresh the status and spaces with the new session.
            await ServerLinkManager.ReconnectAsync(CancellationToken.None);

            await ShowSessionInfoAsync();
            ShowSpaces();
        }
        catch (Exception ex)
        {
            // Any failure in the sequence is logged and shown, and the later steps are skipped.
            Loggers.Network.Error(ex, $"ConnectToServer");
            MessageDialogs.ShowError(
                $"{nameof(Properties.Resources.ConnectToServerFailed)}:\n" +
                ex.Message, this);
        }
        finally
        {
            _connectToServerSemaphore.Release();
            btnConnectToServer.IsEnabled = true;
        }
    }

    private async Task DisconnectFromServer()
    {
        try
        {
            // Same capture of the selection as in ConnectToServer, so ShowSpaces keeps it.
            _serverLink.Spaces = _forbiddenMode
                ? ctlSpacesForbidden.Spaces
                : ctlSpaces.Spaces;

            // Both the stored session and the credentials are removed for the server id built from
            // the current controls.
            ServerConnections.GetSessionRepository().DeletePersistedSession(
                GetCurrentServerId());

            Global.CredentialVault.DeleteServerCredentials(
                GetCurrentServerId());

            // Without this, the status query could return the logged-in state from before the
            // disconnect.
            _cachedSessionInfo.Invalidate();

            await ServerLinkManager.ReconnectAsync(CancellationToken.None);

            await ShowSessionInfoAsync();
            ShowSpaces();
        }
        catch (Exception ex)
        {
            Loggers.Network.Error(ex, $"DisconnectFromServer");
            MessageDialogs.ShowError(
                $"{nameof(Properties.Resources.DisconnectFromServerFailed)}:\n" +
                ex.Message, this);
        }
    }

    #endregion

    #region Spaces

    /// <summary>
    /// Updates the spaces listing from the server
    /// </summary>
    private void btnRefreshSpaces_Click(object sender, RoutedEventArgs e)
    {
        // Host and port must be valid before contacting the server.
        if (!Validate(withSpaces: false))
            return;

        ShowSpaces();
    }

    /// <summary>
    /// Queries the Morph server to load available spaces
    /// </summary>
    private async void ShowSpaces()
    {
        // Forbidden mode is worked out again on every load.
        _forbiddenMode = false;

        // Load spaces only from server if host exists
        if (string.IsNullOrWhiteSpace(Host) || Port <= 0)
        {
            // No usable host or port: both lists are cleared and the message hidden, with no
            // server call.
            WpfUtil.SetVisibility(false, lblMessage);
            ctlSpaces.Clear();
            ctlSpacesForbidden.Clear();
            return;
        }

        try
        {
            // Start levitation.
            OnLoadSpacesStarted(EventArgs.Empty);

            // Busy state is set before any await, so the controls are locked during the request.
            _isUpdatingSpaces = true;
            SetAvailabilityOfControls();

            // Application-wide wait cursor; the finally block resets it.
            Mouse.OverrideCursor = Cursors.Wait;
            btnRefreshSpaces.ActivateIcon();

            // Cancels the previous spaces request so its result is dropped.
            _ctsSpaces?.Cancel();
            _ctsSpaces = new CancellationTokenSource();


            // Built once and used for both the space list and the version check.
            var morphClientConfiguration = CreateMorphClientConfiguration();

            var spaces = await ServerLinkManager.GetServerSpacesAsync(
                morphClientConfiguration,
                _ctsSpaces.Token);

            // Runs only after the spaces arrive and uses the same token. If it throws, the generic
            // catch shows the error instead of the list.
            await MaybeNotifyAboutIncompatibleServer(morphClientConfiguration);

            // Prefers the link's stored selection, then the control's current one, then an empty
            // collection. A clone of it is passed to the control.
            var spacesToDisplay = _serverLink.Spaces ?? ctlSpaces.Spaces;
            spacesToDisplay ??= new ServerSpaceCollection();

            ctlSpaces.Initialize(spacesToDisplay.Clone(), spaces);

            WpfUtil.SetVisibility(true, ctlSpaces);
            WpfUtil.SetVisibility(false, lblMessage, ctlSpacesForbidden);
        }
        catch (OperationCanceledException)
        {
            // nothing to do
        }
        catch (Server.Sdk.Exceptions.MorphApiForbiddenException)
        {
            // Only the flag is set here. ShowSpacesForbidden runs after finally, so this finally
            // cannot clear the busy state it sets.
            _forbiddenMode = true;
        }
        catch (Exception ex)
        {
            // Any other error shows the message, clears the list and hides both space controls.
            lblMessage.ShowError(ex, null, string.Empty);

            ctlSpaces.Clear();

            WpfUtil.SetVisibility(false, ctlSpaces, ctlSpacesForbidden);
            WpfUtil.SetVisibility(true, lblMessage);
        }
        finally
        {
            // Runs after success, cancellation and errors alike, so the cursor, busy flag and
            // completed event are always restored or raised.
            btnRefreshSpaces.DeactivateIcon();
            Mouse.OverrideCursor = null;
            _isUpdatingSpaces = false;
            SetAvailabilityOfControls();

            // Stop levitation.
            OnLoadSpacesCompleted(EventArgs.Empty);
        }

        // Switches to the forbidden flow only after this load has finished.
        if (_forbiddenMode)
        {
            ShowSpacesForbidden();
        }
    }

    private async Task MaybeNotifyAboutIncompatibleServer(
        ClientConfiguration morphClientConfiguration)
    {
        // Uses the current _ctsSpaces, so a new spaces request cancels this check too.
        var serverVersion = await ServerLinkManager.GetServerVersionAsync(
            morphClientConfiguration, _ctsSpaces.Token);

        var designerVersion = Assembly.GetExecutingAssembly().GetName().Version!;

        // No version reported: the warning label keeps its previous visibility.
        if (null == serverVersion)
            return;

        serverVersion = new Version(serverVersion.Major, serverVersion.Minor, serverVersion.Build);
        designerVersion = new Version(designerVersion.Major, designerVersion.Minor,
            designerVersion.Build);

        if (designerVersion <= serverVersion)
        {
            WpfUtil.SetVisibility(false, lblServerVersionError);
            return;
        }

        lblServerVersionError.Text =
            $"Your connected Morph Server version is version {serverVersion}. This might not be compatible with this designer version {designerVersion}. Please keep both in sync by updating either this designer or your connected server.";
        WpfUtil.SetVisibility(true, lblServerVersionError);
    }

    /// <summary>
    /// Checks the configured spaces against the Morph server when listing them is forbidden
    /// </summary>
    private async void ShowSpacesForbidden()
    {
        // Set again so that direct calls also select the forbidden control.
        _forbiddenMode = true;

        try
        {
            // Start levitation.
            OnLoadSpacesStarted(EventArgs.Empty);

            _isUpdatingSpaces = true;
            SetAvailabilityOfControls();

            Mouse.OverrideCursor = Cursors.Wait;

            _ctsSpaces?.Cancel();
            _ctsSpaces = new CancellationTokenSource();

            var morphClientConfiguration = CreateMorphClientConfiguration();
            // Passes the link's own collection, since the server refused to list all spaces.
            var spaces = _serverLink.Spaces;

            await ServerLinkManager.UpdateSpacesAsync(
                morphClientConfiguration, spaces, _ctsSpaces.Token);

            // The control is filled from the link after the update call completes.
            ctlSpacesForbidden.Initialize(_serverLink.Spaces);

            WpfUtil.SetVisibility(true, ctlSpacesForbidden);
            WpfUtil.SetVisibility(false, lblMessage, ctlSpaces);
        }
        catch (OperationCanceledException)
        {
            // nothing to do
        }
        catch (Exception ex)
        {
            lblMessage.ShowError(ex, null, string.Empty);

            WpfUtil.SetVisibility(false, ctlSpaces, ctlSpacesForbidden);
            WpfUtil.SetVisibility(true, lblMessage);
        }
        finally
        {
            Mouse.OverrideCursor = null;
            _isUpdatingSpaces = false;
            SetAvailabilityOfControls();

            // Stop levitation.
            OnLoadSpacesCompleted(EventArgs.Empty);
        }
    }

    /// <summary>
    /// Callback from ctlSpacesForbidden. Returns true only when the server check of that one space
    /// succeeds.
    /// </summary>
    private async Task<bool> CheckSpaceForbidden(ServerSpace space)
    {
        try
        {
            _isUpdatingSpaces = true;
            SetAvailabilityOfControls();

            Mouse.OverrideCursor = Cursors.Wait;

            // Cancels any other pending spaces operation, including an earlier check.
            _ctsSpaces?.Cancel();
            _ctsSpaces = new CancellationTokenSource();

            // Wraps the single space so it can use the same update call as the forbidden listing.
            var spaces = new ServerSpaceCollection([space]);
            var morphClientConfiguration = CreateMorphClientConfiguration();

            await ServerLinkManager.UpdateSpacesAsync(
                morphClientConfiguration, spaces, _ctsSpaces.Token);

            return true;
        }
        catch (OperationCanceledException)
        {
            // no call back, already cancelled
            return false;
        }
        catch (Exception ex)
        {
            Mouse.OverrideCursor = null;
            _isUpdatingSpaces = false;

            MessageDialogs.ShowError(ex.Message, this);
            return false;
        }
        finally
        {
            // Resets the cursor and busy state on every path, including both catch branches.
            Mouse.OverrideCursor = null;
            _isUpdatingSpaces = false;
            SetAvailabilityOfControls();
        }
    }

    /// <summary>
    /// Sanitizes the host name if it is pasted within a string, which also contains additional
    /// content around the host name. (i.e. a .net exception). 
    /// </summary>
    private string SanitizeHost(string input)
    {
        // When nothing matches, the "host" group value is an empty string.
        var match = _extractHostnameRegex.Match(input);
        var host = match.Groups["host"].Value;

        // Text that holds no recognizable host is returned unchanged. Empty or whitespace input
        // returns the empty host value.
        if (string.IsNullOrWhiteSpace(host) && !string.IsNullOrWhiteSpace(input))
        {
            // no sanitizing possible, return input as is instead.
            return input;
        }

        return host;
    }

    /// <param name="input">Input to check</param>
    /// <returns>True if the passed string is a valid hostname, false otherwise.</returns>
    private bool IsHostnameValid(string input)
    {
        // Receives the untrimmed box text, so surrounding spaces are judged by the regex itself.
        return this._hostnameValidationRegex.IsMatch(input);
    }

    /// <summary>
    /// Raised when we download spaces from the server.
    /// </summary>
    public event EventHandler LoadSpacesStarted;

    /// <summary>
    /// Raises the <see cref="LoadSpacesStarted"/> event with the provided
    /// parameter <paramref name="e"/>.
    /// </summary>
    protected virtual void OnLoadSpacesStarted(EventArgs e)
    {
        // The null-conditional call makes raising safe when nobody has subscribed.
        LoadSpacesStarted?.Invoke(this, e);
    }

    public event EventHandler LoadSpacesCompleted;

    /// <summary>
    /// Raises the <see cref="LoadSpacesCompleted"/> event with the provided
    /// parameter <paramref name="e"/>.
    /// </summary>
    protected virtual void OnLoadSpacesCompleted(EventArgs e)
    {
        LoadSpacesCompleted?.Invoke(this, e);
    }
    #endregion Private methods

    #region Repository Handling

    private void SetAvailabilityOfConnectorsControls()
    {
        // Server repository status is shown while it is in use, and the file-repository label
        // otherwise.
        WpfUtil.SetVisibility(
            DataConnectorRepositoryManager.UseServerRepository, tbServerRepository);

        WpfUtil.SetVisibility(
            !DataConnectorRepositoryManager.UseServerRepository, lblFileRepository);

        // The button works only while the server repository is off, so this dialog can switch to
        // it but not back.
        WpfUtil.EnableControls(
            !DataConnectorRepositoryManager.UseServerRepository, btnServerRepository);
    }

    private async void btnServerRepository_Click(object sender, RoutedEventArgs e)
    {
        await ReconnectRepositoryManager();
    }

    private async Task ReconnectRepositoryManager()
    {
        // The choice is saved in the configuration before connecting, so it stays even if
        // connecting fails.
        Global.Configuration.UseServerRepository = true;
        Global.SaveConfiguration();
        DataConnectorRepositoryManager.UseServerRepository = true;

        // Reconnects only when the last connection attempt failed.
        if (ServerLinkManager.GetConnectionState() == ConnectionState.Failed)
        {
            await ServerLinkManager.ReconnectAsync(CancellationToken.None);
        }

        DataConnectorRepositoryManager.Connect();

        // Refreshes the repository controls to show the new state.
        SetAvailabilityOfConnectorsControls();
    }
    #endregion Repository Handling

    #region Licensing

    /// <summary>
    /// Gets / sets a value that states if the licensing tab should
    /// be displayed.
    /// </summary>
    public bool AllowChangeLicense { get; set; }

    private void SetAvailabilityOfLicensingControls()
    {
        // The license tab is hidden for computer-based licensing, or when the host does not allow
        // changing the license.
        WpfUtil.SetVisibility(
               Global.Configuration.LicenseMode != LicenseMode2.ComputerBased
            && AllowChangeLicense, tbiLicense);

        WpfUtil.SetVisibility(
            Global.Configuration.LicenseMode == LicenseMode2.Lease, tbServerLicense);

        WpfUtil.SetVisibility(
            Global.Configuration.LicenseMode == LicenseMode2.UseKey, lblLicenseLey);

        // Disabled once lease mode is active, since there is nothing to switch to.
        WpfUtil.EnableControls(
            Global.Configuration.LicenseMode != LicenseMode2.Lease, btnServerLicensing);
    }

    private async void btnServerLicensing_Click(object sender, RoutedEventArgs e)
    {
        await SwitchToServerLicensing();
    }

    private async Task SwitchToServerLicensing()
    {
        try
        {
            // A newer click cancels the pending one's follow-up steps.
            _ctsLicense?.Cancel();
            _ctsLicense = new CancellationTokenSource();

            Mouse.OverrideCursor = Cursors.Wait;

            // CancellationToken.None lets the license change itself always finish. The token is
            // checked only afterwards, to skip the dialogs and refreshes.
            await LicenseManager.ChangeCurrentLicenseAsync(
                LicenseManager.CreateConfiguration(LicenseMode2.Lease, null), CancellationToken.None);
            LicenseInfo license = LicenseManager.LicenseInfo;

            Mouse.OverrideCursor = null;

            // Cancelled after the change completed: the new license stays, but no messages or
            // refreshes follow.
            if (_ctsLicense.Token.IsCancellationRequested)
                return;

            // An invalid license is reported, yet the refreshes below still run.
            if (license.IsError())
                MessageDialogs.ShowError(string.Format(
                Localizer.Localize("TheCurrentLicenseIsntValidCode"), license.GetErrorMessage()), this);

            Global.WorkflowAppControl.RefreshLicenseInfo();
            LauncherClient.ReloadLicenseInformation();
        }
        catch (OperationCanceledException)
        {
            // user cancelled
        }
        catch (Exception exception)
        {
            // The cursor is reset here because the reset after the await was skipped.
            Mouse.OverrideCursor = null;
            Global.HandleException(exception, null, null);
        }
        finally
        {
            // Runs on every path, so the buttons always match the current license mode.
            SetAvailabilityOfLicensingControls();
        }
    }

    #endregion Licensing
}
