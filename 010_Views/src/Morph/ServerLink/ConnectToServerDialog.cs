/*
 * Lets the user pick how to log in to one server (anonymously, as an internal user, or through an
 * external provider) and produces the credentials and an ApiSession for it. When the window loads,
 * it fetches the server info and then the auth provider list, and raises change notifications so
 * the bindings show which login modes are allowed. On Connect, an anonymous session is opened
 * directly; the other two modes hand a clone of the credentials to a child dialog and keep its
 * result only on success. Two cancellation sources, one shared by the fetches and one for the
 * connect, are cancelled by each new fetch and when the window closes.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts.Logging;
using Morph.CSContracts.ServerLink;

using Morph.DataDrivers;
using Morph.DataDrivers.ExtendedMorphSdk;

using Morph.DataDrivers.MorphServer;

using Morph.Server.Sdk.Model;

using Views;

namespace Morph.ServerLink;

/// <summary>
/// Interaction logic for the window
/// </summary>
internal partial class ConnectToServerDialog : DialogWindowBase, INotifyPropertyChanged
{
    public ConnectToServerDialog(ServerIdentifier serverId)
    {
        _serverId = serverId;
        // Falls back to an empty container when the vault has no saved credentials for this
        // server; the mapping below turns the saved credential type into the starting login mode.
        Credentials = Global.CredentialVault.LoadServerCredentials<ServerCredentialsContainer>(_serverId) ?? new ServerCredentialsContainer();
        // Both external credential types map to the external mode, None maps to anonymous, and any
        // other type defaults to the internal mode.
        _selectedMode = Credentials.Type switch
        {
            ServerCredentialsContainer.CredentialType.InternalIdP => LoginMode.SelectedInternalIdp,
            ServerCredentialsContainer.CredentialType.ExternalInteractive => LoginMode.SelectedExternalIdp,
            ServerCredentialsContainer.CredentialType.AdSeamlessIdP => LoginMode.SelectedExternalIdp,

            ServerCredentialsContainer.CredentialType.None => LoginMode.SelectedAnonymous,
            _ => LoginMode.SelectedInternalIdp,
        };
        InitializeComponent();
    }

    readonly ServerIdentifier _serverId;

    ServerInfo? _serverInfo;

    Morph.DataDrivers.ExtendedMorphSdk.Dto.AuthProviderDto[]? _externalProviders = null;

    /// <summary>
    /// True when at least one provider passed the filter in FetchExternalProviders, or when the
    /// server info lists an AD seamless provider. For example, an empty provider array with
    /// IsAdUserAllowed true still gives true.
    /// </summary>
    private bool HasExternalProviders =>
            _externalProviders switch
            {
                null => false,
                { Length: > 0 } => true,
                _ => false
            } || IsAdUserAllowed;

    LoginMode _selectedMode;

    /// <summary>
    /// Cancelled when window is being closed
    /// </summary>
    CancellationTokenSource? _ctsGetInfo = null;

    /// <summary>
    /// Cancelled when window is being closed
    /// </summary>
    CancellationTokenSource? _ctsConnect = null;

    public ApiSession? Session { get; private set; } = null;

    protected override void OnClosed(EventArgs e)
    {
        Cancel();
        base.OnClosed(e);
    }


    private async void window_Loaded(object sender, RoutedEventArgs e)
    {
        // The provider fetch starts only after the server info fetch has finished, because each
        // begins by calling Cancel, which would abort a fetch still running.
        await GetServerInfo();
        await FetchExternalProviders();
    }

    /// <summary>
    /// Fetch the server info from the server.
    /// </summary>
    private async Task GetServerInfo()
    {
        try
        {
            // Connect stays disabled until server info arrives, and it stays disabled if the fetch
            // fails or is cancelled.
            btnConnect.IsEnabled = false;

            // Cancels any running fetch or connect before _ctsGetInfo is replaced, so only the
            // newest fetch can complete.
            Cancel();

            _ctsGetInfo = new();

            _serverInfo = await ServerConnections.GetConnectionProvider().GetServerInfoAsync(_serverId, _ctsGetInfo.Token);

            // The allowed-mode properties are computed from _serverInfo, so bindings must be told
            // to read them again.
            OnPropertyChanged(nameof(IsServerUserAllowed));
            OnPropertyChanged(nameof(IsAnonymousUserAllowed));
            OnPropertyChanged(nameof(IsExternalAllowed));

            btnConnect.IsEnabled = true;
        }
        catch (OperationCanceledException)
        {
            // ignore
        }
        catch (Exception ex)
        {
            Loggers.Network.Error(ex, nameof(GetServerInfo));
            MessageDialogs.ShowError("Getting server info failed!\r\n" + ex.Message, this);
            btnConnect.IsEnabled = false;
        }
    }

    private async Task FetchExternalProviders()
    {

        try
        {
            Cancel();

            _ctsGetInfo = new();
            // The standalone client is disposed when the try block exits, whether it succeeds or
            // throws.
            using var client = ServerConnections.GetConnectionProvider().CreateStandaloneClient(_serverId);
            var providers = await client.GetAuthProvidersAsync(_ctsGetInfo.Token);

            // Keeps only AD seamless and externally interactive providers; these are the ones the
            // external account dialog is offered.
            _externalProviders = providers
                .Where(b => b.IsAdSeamlessIdP() || b.IsExternalInteractive())
                .ToArray();


            OnPropertyChanged(nameof(IsExternalAllowed));
        }
        catch (OperationCanceledException)
        {
            // ignore
        }
        catch (Exception ex)
        {
            Loggers.Network.Error(ex, nameof(FetchExternalProviders));
            // Raised on failure too, because IsExternalAllowed can still be true through an AD
            // provider listed in the server info.
            OnPropertyChanged(nameof(IsExternalAllowed));

        }
    }

    /// <summary>
    /// Cancel the connection (may be called when window is being closed).
    /// </summary>
    private void Cancel()
    {
        _ctsGetInfo?.Cancel();
        _ctsConnect?.Cancel();
    }

    private void btnConnectAsExpired_Click(object sender, RoutedEventArgs e)
    {
        // Builds a placeholder session locally and closes the window with success, without
        // contacting the server.
        ConnectAsExpired();
        DialogResult = true;
    }

    private async void btnConnect_Click(object sender, RoutedEventArgs e)
    {
        // The selected mode picks the branch. The child dialogs get a clone, so edits made in a
        // cancelled child never reach this dialog's Credentials.
        if (IsAnonymousUser)
        {
            var session = await ConnectAnonymous();
            if (session)
            {
                DialogResult = true;
            }
        }
        else if (IsServerUser)
        {
            if (ConnectToServerInternalUserDialog.ShowDialog(out var creds, out var sess, _serverId, CloneCredentials(Credentials), this))
            {
                // Assigning Credentials also recomputes the selected mode and raises notifications
                // for the bound properties.
                Credentials = creds;
                Session = sess;
                DialogResult = true;
            }
        }
        else
        {
            // The external dialog is opened only when the external mode is actually selected;
            // otherwise the click does nothing.
            if (IsExternalUser &&
                ConnectToServerExternalAccountDialog.ShowDialog(out var creds, out var sess, _serverId, _externalProviders, _serverInfo, CloneCredentials(Credentials), this))
            {
                Credentials = creds;
                Session = sess;
                DialogResult = true;
            }
        }
    }

    /// <summary>
    /// Credentials used for the connection.
    /// </summary>
    ServerCredentialsContainer? _credentials;

    public string InternalIdpUserName
    {
        // Null-forgiving: this returns null when no username was stored.
        get => Credentials.InternalIdpUsername!;
        set
        {
            if (Credentials.InternalIdpUsername == value) return;
            Credentials.InternalIdpUsername = value;
            OnPropertyChanged();
        }
    }

    public string InternalIdpUserPassword
    {
        get => Credentials.InternalIdpPassword!;
        set
        {
            if (Credentials.InternalIdpPassword == value) return;
            Credentials.InternalIdpPassword = value;
            OnPropertyChanged();
        }
    }

    public ServerCredentialsContainer Credentials
    {
        get => _credentials!;
        private set
        {
            // Assigning the same instance again skips the mode update and all notifications.
            if (Equals(value, _credentials)) return;
            _credentials = value;
            _selectedMode = _credentials?.Type switch
            {
                ServerCredentialsContainer.CredentialType.InternalIdP => LoginMode.SelectedInternalIdp,
                ServerCredentialsContainer.CredentialType.ExternalInteractive => LoginMode.SelectedExternalIdp,
                ServerCredentialsContainer.CredentialType.AdSeamlessIdP => LoginMode.SelectedExternalIdp,

                ServerCredentialsContainer.CredentialType.None => LoginMode.SelectedAnonymous,
                _ => LoginMode.SelectedInternalIdp,
            };

            OnPropertyChanged();
            OnPropertyChanged(nameof(InternalIdpUserName));
            OnPropertyChanged(nameof(InternalIdpUserPassword));

            OnPropertyChanged(nameof(IsAnonymousUser));
            OnPropertyChanged(nameof(IsExternalUser));
            OnPropertyChanged(nameof(IsServerUser));
        }
    }


    /// <summary>
    /// Clone the credentials to pass to a dialog.
    /// </summary>
    private static ServerCredentialsContainer CloneCredentials(ServerCredentialsContainer? source)
    {
        // A null source yields an empty container.
        if (source is null)
        {
            return new();
        }
        return new()
        {
            Type = source.Type,
            InternalIdpUsername = source.InternalIdpUsername,
            InternalIdpPassword = source.InternalIdpPassword,
            ExternalIdPId = source.ExternalIdPId,
        };
    }

    /// <summary>
    /// Connect as an anonymous user.
    /// </summary>
    private async Task<bool> ConnectAnonymous()
    {
        try
        {
            _ctsConnect = new();
            // Sets the shared container to anonymous before the await, so it stays None even if
            // opening the session fails.
            Credentials.Type = ServerCredentialsContainer.CredentialType.None;

            // The token lets Cancel abort the session request when the window closes.
            Session = await ServerConnections.GetConnectionProvider().OpenSession(_serverId, Credentials, _ctsConnect.Token);

            Loggers.Network.Information($"Connected to {_serverId}.", _serverId, Session.GetType().Name);
            return true;
        }
        catch (OperationCanceledException)
        {
            // Cancellation, for example from closing the window, returns false without showing an
            // error.
            return false;
        }
        catch (Exception ex)
        {
            Loggers.Network.Error(ex, "OpenSession");
            MessageDialogs.ShowError("Login failed!\r\n" + ex.Message, this);
            return false;
        }
    }

    /// <summary>
    /// Connected as expired user.
    /// </summary>
    private void ConnectAsExpired()
    {

        // The session is deserialized from a fixed JSON document with an Unknown user type, no
        // user name and no external account.
        Session = ApiSessionSerializationFactory.Deserialize("""
            {
              "type": "Morph.Server.Sdk.Model.ApiSession",
              "userType": "Unknown",
              "userName": null,
              "isExternalAccount": false,
              "validFlags": 2
            }
            """);
    }


    /// <summary>
    /// Assigning false is ignored. The mode changes only when a different flag is set to true, and
    /// the other two flags are then notified so that just one of the three reads true.
    /// </summary>
    public bool IsAnonymousUser
    {
        get => _selectedMode == LoginMode.SelectedAnonymous;
        set
        {
            if (value && _selectedMode != LoginMode.SelectedAnonymous)
            {
                _selectedMode = LoginMode.SelectedAnonymous;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsExternalUser));
                OnPropertyChanged(nameof(IsServerUser));
            }
        }
    }

    public bool IsExternalUser
    {
        get => _selectedMode == LoginMode.SelectedExternalIdp;
        set
        {
            if (value && _selectedMode != LoginMode.SelectedExternalIdp)
            {
                _selectedMode = LoginMode.SelectedExternalIdp;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsAnonymousUser));
                OnPropertyChanged(nameof(IsServerUser));
            }
        }
    }

    public bool IsServerUser
    {
        get => _selectedMode == LoginMode.SelectedInternalIdp;
        set
        {
            if (value && _selectedMode != LoginMode.SelectedInternalIdp)
            {
                _selectedMode = LoginMode.SelectedInternalIdp;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsAnonymousUser));
                OnPropertyChanged(nameof(IsExternalUser));
            }
        }
    }


    /// <summary>
    /// False until server info has loaded or when it has no provider list; the same holds for the
    /// two properties below.
    /// </summary>
    public bool IsServerUserAllowed =>
        _serverInfo?.AuthProviders?.OfType<InternalIdP>().Any() ?? false;

    public bool IsAnonymousUserAllowed =>
        _serverInfo?.AuthProviders?.OfType<AnonymousIdP>().Any() ?? false;

    public bool IsAdUserAllowed =>
        _serverInfo?.AuthProviders?.OfType<AdSeamlessIdP>().Any() ?? false;

    /// <summary>
    /// Re-notified after each fetch, because it depends on both _externalProviders and _serverInfo.
    /// </summary>
    public bool IsExternalAllowed => HasExternalProviders;


    #region INotifyPropertyChanged

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the calling property's name when no name is passed.
    /// </summary>
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected bool SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        // Returns false and raises nothing when the value is unchanged under the type's default
        // equality.
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }

    #endregion


    /// <summary>
    /// Both outputs are null unless the dialog ends with DialogResult true.
    /// </summary>
    public static bool ShowDialog(out ServerCredentialsContainer? credentials,
        out ApiSession? session,
            ServerIdentifier serverId,
            Window? owner)
    {
        credentials = null;
        session = null;
        var dlg = new ConnectToServerDialog(serverId)
        {
            Owner = owner
        };
        // ShowDialog returns a nullable bool, so a window closed without a result counts as
        // failure here.
        if (dlg.ShowDialog() == true)
        {
            credentials = dlg.Credentials;
            session = dlg.Session;
            return true;
        }
        return false;
    }
}
