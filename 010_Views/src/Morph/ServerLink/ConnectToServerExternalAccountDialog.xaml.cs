/*
 * A modal WPF dialog that lists the server's external sign-in providers as radio buttons and opens
 * an ApiSession through the selected one. After the constructor stores the inputs, the Loaded
 * handler builds the buttons and then preselects one from any existing credentials. The Continue
 * button runs Connect, which either opens a session with Windows credentials or runs a browser
 * sign-in behind a wait dialog. On success it fills Session, updates the shared Credentials
 * container and closes the dialog with a true result. A single cancellation source, _ctsConnect,
 * is shared by Connect, Cancel and window closing, so closing the window aborts any attempt in
 * flight.
 */
using Morph.CSContracts;
using Morph.CSContracts.ServerLink;
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.DataDrivers.ExtendedMorphSdk.Dto;
using Morph.DataDrivers.ExtendedMorphSdk.Exceptions;
using Morph.DataDrivers.MorphServer;
using Morph.Server.Sdk.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Views;

namespace Morph.ServerLink;
using Logging = Morph.CSContracts.Logging;

/// <summary>
/// Interaction logic for ConnectToServerExternalAccountDialog.xaml
/// </summary>
internal partial class ConnectToServerExternalAccountDialog : DialogWindowBase
{
    /// <summary> Result </summary>
    public ApiSession Session { get; private set; } // filled on success
    /// <summary> Result </summary>
    public ServerCredentialsContainer Credentials { get; }

    public ConnectToServerExternalAccountDialog(
        ServerIdentifier serverId,
        AuthProviderDto[] oauthProviders,
        ServerInfo serverInfo,
        ServerCredentialsContainer? existingCreds)
    {
        _serverId = serverId;
        // A null provider list becomes an empty array, so no buttons are built and Connect only
        // reports "Please select a login option".
        _oauthProviders = oauthProviders ?? [];
        _serverInfo = serverInfo ?? throw new ArgumentNullException(nameof(serverInfo));
        // An existing container is reused rather than copied, so Connect's changes to Type and
        // ExternalIdPId also show up in the caller's instance.
        Credentials = existingCreds ?? new ServerCredentialsContainer();

        InitializeComponent();
    }

    protected override void OnClosed(EventArgs e)
    {
        // Cancelling here makes a pending OpenSession or browser sign-in stop; Connect then takes
        // its OperationCanceledException branch.
        Cancel();
        base.OnClosed(e);
    }

    private void window_Loaded(object sender, RoutedEventArgs e)
    {
        BuildProviderList();
        // Order matters: BuildProviderList checks the first button by default, and
        // PreSelectProvider may then override that with a match from the stored credentials.
        PreSelectProvider();
    }

    private void Cancel()
    {
        _ctsConnect?.Cancel();
    }

    /// <summary>
    /// This is an async void event handler, so this catch keeps any exception that escapes Connect
    /// from going unhandled on the dispatcher.
    /// </summary>
    private async void btnContinue_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (await Connect())
            {
                // Setting DialogResult closes the modal window and makes the static ShowDialog
                // return true.
                DialogResult = true;
            }
        }
        catch (Exception ex)
        {
            Logging.Loggers.Network.Error(ex, "ConnectToServerExternalAccountDialog: unexpected error");
            MessageBox.Show(this, "Unexpected error: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void BuildProviderList()
    {
        // Both collections are cleared together, so the panel and the lookup list stay in the same
        // order and count if this runs again.
        pnlProviders.Children.Clear();
        _providerRadioButtons.Clear();

        foreach (var provider in _oauthProviders)
        {
            var rb = CreateProviderRadioButton(provider);
            _providerRadioButtons.Add(rb);
            pnlProviders.Children.Add(rb);
        }

        // Select the first provider as default
        if (_providerRadioButtons.Any())
            _providerRadioButtons[0].IsChecked = true;
    }

    /// <summary>
    /// The provider is kept in Tag, and PreSelectProvider and Connect cast it back from there. For
    /// example, an "ad" provider whose IdPId is not "ADSeamless" shows its name plus a second line
    /// naming the current Windows user.
    /// </summary>
    private RadioButton CreateProviderRadioButton(AuthProviderDto provider)
    {
        var rb = new RadioButton 
        { 
            Tag = provider,
            Margin = new Thickness(5),
            GroupName = "AuthProvider",
        };

        // The shared style is applied only if the resource is found; otherwise the default
        // RadioButton look stays.
        var radioButtonControlLikeStyle = TryFindResource("RadioButtonControlLike") as Style;
        if (radioButtonControlLikeStyle != null)
            rb.Style = radioButtonControlLikeStyle;

        string displayText;

        // The name is read for every provider, but only the "ad" branch uses it.
        var userName = WindowsIdentity.GetCurrent().Name;

        switch (provider.IdPType)
        {
            case "ad":
                displayText = provider.IdPId == "ADSeamless"
                ? provider.DisplayName
                : provider.DisplayName + "\n(Connect using " + userName + ")";
                ; break;

            case "wh":
                displayText = provider.DisplayName + "\n(MorphFS Windows Accounts)"; break;
            case "lx":
                displayText = provider.DisplayName + "\n(MorphFS Linux Accounts)"; break;
            case "di":
                displayText = provider.DisplayName + "\n(MorphFS Database Accounts)"; break;
            case "fs":
                displayText = provider.DisplayName + "\n(MorphFS Accounts)"; break;
            default:
                displayText = provider.DisplayName; break;
        }

        rb.Content = new TextBlock { Text = displayText };
        return rb;
    }

    private void PreSelectProvider()
    {
        // If no seamless provider is in the list, rb is null and the default first selection
        // stays.
        if (Credentials.Type == ServerCredentialsContainer.CredentialType.AdSeamlessIdP)
        {
            var rb = _providerRadioButtons.FirstOrDefault(b => ExtendedMorphServerApiClientHelpers.IsAdSeamlessIdP((AuthProviderDto)b.Tag));
            if (rb != null) rb.IsChecked = true;
        }
        else if (Credentials.Type == ServerCredentialsContainer.CredentialType.ExternalInteractive &&
                 !string.IsNullOrEmpty(Credentials.ExternalIdPId))
        {
            // An interactive provider is chosen only when its IdPId equals the stored
            // ExternalIdPId, so the same provider is offered again.
            var rb = _providerRadioButtons.FirstOrDefault(r =>
            {
                var prov = (AuthProviderDto)r.Tag;
                return ExtendedMorphServerApiClientHelpers.IsExternalInteractive(prov) &&
                       prov.IdPId == Credentials.ExternalIdPId;
            });
            if (rb != null) rb.IsChecked = true;
        }
    }

    private async Task<bool> Connect()
    {
        // All buttons share one GroupName, so at most one of them is checked.
        var provider = _providerRadioButtons.FirstOrDefault(b => b.IsChecked == true);
        if (provider == null)
        {
            txtStatus.Text = "Please select a login option";
            txtStatus.Visibility = Visibility.Visible;
            return false;
        }

        // Disabling the button blocks a second click while the attempt runs; the finally block
        // turns it back on for every outcome.
        btnContinue.IsEnabled = false;
        txtStatus.Visibility = Visibility.Visible;
        lblWarning.Visibility = Visibility.Collapsed;

        try
        {
            // Any earlier attempt is cancelled before its source is replaced, so only the newest
            // token stays live.
            Cancel();
            _ctsConnect = new CancellationTokenSource();

            var prov = (AuthProviderDto)provider.Tag;

            // 1. AD Seamless
            if (ExtendedMorphServerApiClientHelpers.IsAdSeamlessIdP(prov))
            {
                txtStatus.Text = "Connecting seamlessly using Windows credentials...";
                // The type is set before OpenSession because the same Credentials object is passed
                // in and tells the provider how to sign in.
                Credentials.Type = ServerCredentialsContainer.CredentialType.AdSeamlessIdP;

                Session = await ServerConnections.GetConnectionProvider().OpenSession(_serverId, Credentials, _ctsConnect.Token);
            }
            // 2. External IdP (interactive sign-in in the browser)
            else if (ExtendedMorphServerApiClientHelpers.IsExternalInteractive(prov))
            {
                txtStatus.Visibility = Visibility.Collapsed;

                // This client has no authentication and is used only for the browser sign-in; it
                // is disposed when this block exits.
                using var browserNegClientNoAuth = ServerConnections.GetConnectionProvider().CreateStandaloneClient(_serverId);

                // The URL is opened through the shell, which hands it to the default browser, on a
                // thread-pool task. A failure is logged and rethrown so it reaches
                // SignInInteractive's caller.
                Func<string, CancellationToken, Task> openUrl = async (url, ct) => await Task.Run(() =>
                {
                    try
                    {
                        Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
                    }
                    catch (Exception ex)
                    {
                        Logging.Loggers.Network.Error(ex, "Failed to open authentication URL");
                        throw;
                    }
                }, ct);

                // The task is started but not awaited here; the wait dialog watches it and gets
                // the same source, so cancelling there also cancels the sign-in.
                var authTask = browserNegClientNoAuth.SignInInteractive(prov.IdPId, prov.CanKeepLongSession, openUrl, _ctsConnect.Token); // send off the request

                bool success = await BrowserAuthenticationWaitDialog.ShowDialogAsync(authTask, _ctsConnect, this); // waits on the request and returns

                if (!success)
                {
                    return false; // user cancelled - keep dialog open
                }

                // Awaiting the finished task gives the session or rethrows its failure into the
                // catch blocks below.
                Session = await authTask;

                // The credentials are updated only after a successful sign-in, so a failed or
                // cancelled attempt keeps the earlier type and IdP id.
                Credentials.Type = ServerCredentialsContainer.CredentialType.ExternalInteractive;
                Credentials.ExternalIdPId = prov.IdPId;
            }

            Logging.Loggers.Network.Information("Connected to the Morph Server {serverId} with {credsType}", _serverId, Session.GetType().Name);

            lblWarning.Visibility = Visibility.Collapsed;
            return true;
        }
        catch (OperationCanceledException)
        {
            // Cancellation is silent: the status and the warning are hidden, and the dialog stays
            // open.
            txtStatus.Visibility = Visibility.Collapsed;
            lblWarning.Visibility = Visibility.Collapsed;
            return false;
        }
        catch (DeviceAuthFailedException ex)
        {
            Logging.Loggers.Network.Error(ex, "[ConnectToServerExternalAccountDialog] Connect");
            lblWarning.Visibility = Visibility.Visible;
            lblWarning.Text = "Connection failed: " + ex.Message + "\n(Contact Your Support Provider regarding this alert)";
            return false;
        }
        catch (Exception ex)
        {
            Logging.Loggers.Network.Error(ex, "[ConnectToServerExternalAccountDialog] Connect");
            lblWarning.Visibility = Visibility.Visible;
            lblWarning.Text = "Connection failed: " + ex.Message + "\n(Contact Your Support Provider regarding this alert)";
            return false;
        }
        finally
        {
            btnContinue.IsEnabled = true;
        }
    }

    /// <summary>
    /// The out values stay null unless the dialog closed with a true result, which only Continue's
    /// successful Connect sets.
    /// </summary>
    public static bool ShowDialog(
        out ServerCredentialsContainer? credentials,
        out ApiSession? session,
        ServerIdentifier serverId,
        AuthProviderDto[] oauthProviders,
        ServerInfo serverInfo,
        ServerCredentialsContainer? existingCreds,
        Window owner)
    {
        credentials = null;
        session = null;

        var dialog = new ConnectToServerExternalAccountDialog(serverId, oauthProviders, serverInfo, existingCreds)
        {
            Owner = owner
        };

        var result = dialog.ShowDialog();
        if (result == true)
        {
            credentials = dialog.Credentials;
            session = dialog.Session;
            return true;
        }

        return false;
    }

    private readonly AuthProviderDto[] _oauthProviders;
    private readonly ServerIdentifier _serverId;
    /// <summary>
    /// One button per provider, in the same order as _oauthProviders.
    /// </summary>
    private readonly List<RadioButton> _providerRadioButtons = [];
    private readonly ServerInfo _serverInfo;
    /// <summary>
    /// This is null until the first Connect, so Cancel does nothing if the window closes before any
    /// attempt.
    /// </summary>
    private CancellationTokenSource? _ctsConnect;
}
