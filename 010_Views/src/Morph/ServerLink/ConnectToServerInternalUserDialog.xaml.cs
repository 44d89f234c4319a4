/*
 * A modal WPF dialog collects a username and password for the server's internal identity provider,
 * opens an API session with them and returns both the credentials and the session. The static
 * ShowDialog builds the window and, only on a true dialog result, copies out Credentials and
 * Session. Continue validates the inputs, cancels any earlier attempt, copies the password into
 * the shared credentials object and awaits OpenSession. A legacy session or any other failure
 * shows error text and refits the window height so the user can retry. Closing the window cancels
 * a pending connect.
 */
using System.Diagnostics.CodeAnalysis;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Logging;
using Morph.CSContracts.ServerLink;
using Morph.DataDrivers.MorphServer;
using Morph.Server.Sdk;
using Morph.Server.Sdk.Model;
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Views;

namespace Morph.ServerLink;

internal partial class ConnectToServerInternalUserDialog : DialogWindowBase, INotifyPropertyChanged
{
    public ConnectToServerInternalUserDialog(ServerIdentifier serverId, ServerCredentialsContainer? existingCreds)
    {
        _serverId = serverId;
        // The caller's container is reused, not copied, so its type and later its username and
        // password are changed even if the dialog is cancelled.
        Credentials = existingCreds ?? new ServerCredentialsContainer();
        Credentials.Type = ServerCredentialsContainer.CredentialType.InternalIdP;
        InitializeComponent();
    }

    private readonly ServerIdentifier? _serverId;
    private CancellationTokenSource? _ctsConnect;
    /// <summary>
    /// The height the window adds around its content, measured once on load and added back whenever
    /// the height is refitted to the content.
    /// </summary>
    private double _windowChromeHeight;
    public ApiSession? Session { get; private set; }
    public ServerCredentialsContainer Credentials { get; }

    public string InternalIdpUserName
    {
        get => Credentials.InternalIdpUsername;
        set
        {
            // Unchanged values raise no PropertyChanged.
            if (Credentials.InternalIdpUsername == value) return;
            Credentials.InternalIdpUsername = value;
            OnPropertyChanged(nameof(InternalIdpUserName));
        }
    }

    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);
        SizeToContent = SizeToContent.Height;
        ResizeMode = ResizeMode.CanResizeWithGrip;
    }

    protected override void OnClosed(EventArgs e)
    {
        Cancel();
        base.OnClosed(e);
    }

    private void window_Loaded(object? sender, RoutedEventArgs e)
    {
        // For example, a 300-pixel window around 260 pixels of content gives 40. Setting MinHeight
        // and MaxHeight to the same value pins the height, so the grip can change only the width.
        _windowChromeHeight = ActualHeight - ((Content as FrameworkElement)?.ActualHeight ?? 0);
        MinHeight = ActualHeight;
        MaxHeight = ActualHeight;
        txtUserName.Focus();
    }

    private void window_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Only a visible error needs refitting, because a width change can rewrap its text onto
        // more or fewer lines. For example, content of 320 plus chrome of 40 pins the height at
        // 360.
        if (txtError.Visibility != Visibility.Visible)
            return;
        UpdateLayout();
        var contentHeight = (Content as FrameworkElement)?.ActualHeight ?? 0;
        Height = contentHeight + _windowChromeHeight;
        MinHeight = Height;
        MaxHeight = Height;
    }

    private void Cancel()
    {
        _ctsConnect?.Cancel();
    }

    [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "User is presented with problem.")]
    private async void btnContinue_Click(object? sender, RoutedEventArgs e)
    {
        const string logMessage = $"{nameof(ConnectToServerInternalUserDialog)}.{nameof(btnContinue_Click)}:";
        try
        {
            // Connect reports its own failures; this catch only logs exceptions that escape it,
            // because an async void handler has no caller to receive them.
            var success = await Connect();
            if (success)
                DialogResult = true;
            // else error has been displayed - user is free to retry
        }
        catch (Exception x)
        {
            Loggers.Network.Error(x, logMessage);
        }
    }

    private async Task<bool> Connect()
    {
        const string logMessage = $"{nameof(ConnectToServerInternalUserDialog)}.{nameof(Connect)}:";
        if (!Validate()) return false;

        btnContinue.IsEnabled = false;
        try
        {
            txtError.Visibility = Visibility.Collapsed;
            try
            {
                // Any earlier attempt ends with OperationCanceledException, which returns false
                // without showing an error.
                Cancel();
                _ctsConnect = new CancellationTokenSource();
                // The PasswordBox is read only at connect time, so the stored password is whatever
                // was entered on the last Continue.
                Credentials.InternalIdpPassword = pwdUserPassword.Password;
                var session = await ServerConnections.GetConnectionProvider().OpenSession(_serverId!, Credentials, _ctsConnect.Token);
                Loggers.Network.Information($"{logMessage} Server returned a {nameof(ApiSession)} when connecting to: {{ServerId}}. Session type: {{SessionType}}.", _serverId!, session.GetType().Name);
                // A legacy session is rejected by throwing, which the general catch below reports
                // like any other connect failure.
                if (session is LegacyApiSession legacySession)
                    throw new InvalidOperationException($"{logMessage} User has been prompted to enter credentials - only supported for desktop.NET. Received {nameof(ApiSession)} type: {legacySession.GetType().Name}");
                Session = session;
                return true;
            }
            catch (OperationCanceledException)
            {
                // Button Continue click always cancels an exsiting connection request and creates a new one - so ignore "user cancelled."
                return false;
            }
            catch (Exception x)
            {
                Loggers.Network.Error(x, logMessage);
                txtError.Text = $"Connect failed: {x.Message}";
                txtError.Visibility = Visibility.Visible;
                // The refit runs at Loaded priority so that layout has measured the newly visible
                // error text before the height is recomputed.
                await Dispatcher.BeginInvoke(() =>
                {
                    UpdateLayout();
                    var contentHeight = (Content as FrameworkElement)?.ActualHeight ?? 0;
                    Height = contentHeight + _windowChromeHeight;
                    MinHeight = Height;
                    MaxHeight = Height;
                }, System.Windows.Threading.DispatcherPriority.Loaded);
                return false;
            }
        }
        finally
        {
            // Runs after success, cancellation and failure alike, so the button always comes back.
            btnContinue.IsEnabled = true;
        }
    }

    public bool Validate()
    {
        // Checks stop at the first failing field, so only one problem is reported at a time.
        if (!txtUserName.ValidateInput(Localizer.Localize("SDK/InternalUsername"), false, null, false)) return false;
        if (!ValidationHelper.ValidatePasswordBox(pwdUserPassword, "SDK/Password", null))
            return false;
        return true;
    }

    public static bool ShowDialog(out ServerCredentialsContainer? credentials, out ApiSession? session,
        ServerIdentifier? serverId,
        ServerCredentialsContainer? existingCreds,
        Window? owner)
    {
        credentials = null;
        session = null;
        var dlg = new ConnectToServerInternalUserDialog(serverId!, existingCreds) { Owner = owner };
        // A null dialog result counts as a cancel, and both out values stay null.
        if (dlg.ShowDialog() ?? false)
        {
            credentials = dlg.Credentials;
            session = dlg.Session;
            return true;
        }

        return false;
    }

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected bool SetField<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
    {
        // Returns false and raises no event when the default equality comparer finds the values
        // equal.
        if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(field, value)) return false;

        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }

    #endregion
}
