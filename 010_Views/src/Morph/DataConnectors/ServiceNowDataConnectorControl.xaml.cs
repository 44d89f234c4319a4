/*
 * Provides the WPF editor for a ServiceNow data connector. ShowProperties copies the connector
 * into the form, and Validate checks the fields required by the chosen authentication type. Apply
 * writes the form back through ApplyTo. The selected authentication type decides which fields are
 * visible and editable; SetAvailabilityOfControls recomputes this and runs again whenever the
 * type, scopes or authorization status change. The authorization-code flow builds a throwaway
 * connector from the form, runs an interactive OAuth2Authenticator and, in its event handlers,
 * stores or clears the session on the edited connector. Test runs a driver connection check
 * against a throwaway copy of the form plus the current session.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using static Morph.CSContracts.Constants;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Logging;
using Morph.CSContracts.OAuth2;
using Morph.CSContracts.Util;
using Morph.DataDrivers.OAuth2;
using Morph.DataDrivers.OAuth2.Model;
using Morph.DataDrivers.ServiceNow;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.DataConnectors;

/// <summary>
/// Interaction logic for ServiceNowDataConnectorControl.xaml
/// </summary>
internal partial class ServiceNowDataConnectorControl
{
    public ServiceNowDataConnectorControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Null when the base DataConnector is not a ServiceNow connector; several members return early
    /// then, but the event handlers and SetAvailabilityOfControls dereference it with ! and rely on
    /// it being set.
    /// </summary>
    private ServiceNowDataConnector? CastedDataConnector => DataConnector as ServiceNowDataConnector;

    private bool IsBasicAuthentication => AuthenticationType == ServiceNowAuthenticationType.Basic;

    private bool IsAuthorizationCode => AuthenticationType == ServiceNowAuthenticationType.OAuth2AuthorizationCode;

    /// <summary>
    /// Every type other than Basic counts as OAuth2, so the client id and secret fields show for
    /// each OAuth2 variant, while the status and scopes controls show only for authorization code.
    /// </summary>
    private bool IsOAuth2Authentication => !IsBasicAuthentication;

    /// <summary>
    /// Indicates if the connector can be tested.
    /// </summary>
    public override bool CanTest =>
        CastedDataConnector is not null && (IsBasicAuthentication || (IsAuthorizationCode && CastedDataConnector.WasAuthorized));

    /// <summary>
    /// Show properties
    /// </summary>
    public override void ShowProperties()
    {
        if (CastedDataConnector is null)
        {
            return;
        }

        AuthenticationType = CastedDataConnector.AuthenticationType;
        InstanceUrl = CastedDataConnector.InstanceUrl;
        Username = CastedDataConnector.Username;
        UserPassword = CastedDataConnector.UserPassword;
        ClientId = CastedDataConnector.ClientId;
        ClientSecret = CastedDataConnector.ClientSecret;
        Scopes = CastedDataConnector.Scopes;
        // UpdateOAuthStatus reads the just-loaded session and type, so it has to follow the
        // assignments above.
        UpdateOAuthStatus();
        SetAvailabilityOfControls();
    }

    private void SetAvailabilityOfControls()
    {
        WpfUtil.SetVisibility(IsBasicAuthentication, tbUsername, txtUsername, tbUserPassword, pwdUserPassword);
        WpfUtil.SetVisibility(IsOAuth2Authentication, tbClientId, txtClientId, tbClientSecret, pwdClientSecret);
        WpfUtil.SetVisibility(IsAuthorizationCode, ctlOAuthStatus, tbScopes, ctlScopes);
        // The hint appears only while OAuth2 is selected and no scope is entered;
        // CtlScopes_OnItemsChanged reruns this so the hint follows scope edits.
        WpfUtil.SetVisibility(Scopes.IsListNullOrEmpty() && IsOAuth2Authentication, tbScopesHint);
        // After a successful authorization-code login, the type, URL, client and scope fields are
        // locked; they unlock only when WasAuthorized is cleared by cancelling authorization or by
        // an error.
        WpfUtil.EnableControls(!IsAuthorizationCode || !CastedDataConnector!.WasAuthorized, cboAuthenticationType, txtInstanceUrl, txtClientId,
            pwdClientSecret, ctlScopes);
    }

    /// <summary>
    /// Validates the user-entered data and
    /// shows an error message if needed.
    /// </summary>
    public override bool Validate()
    {
        // Checks stop at the first failing field; the instance URL is required for every
        // authentication type.
        if (!txtInstanceUrl.ValidateInput(ConnectorsRes.txtInstanceUrl_Label, false, null, false))
        {
            return false;
        }

        if (IsBasicAuthentication)
        {
            if (!txtUsername.ValidateInput(ConnectorsRes.text_Username, false, null, false))
            {
                return false;
            }

            if (!ValidationHelper.ValidatePasswordBox(pwdUserPassword, ConnectorsRes.text_Password, null))
            {
                return false;
            }
        }

        // For OAuth2 only the client id is checked here; the secret is not validated.
        if (IsOAuth2Authentication)
        {
            if (!txtClientId.ValidateInput(ConnectorsRes.label_ClientId, false, null, false))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Applies the changes made in the control.
    /// </summary>
    public override void Apply()
    {
        ApplyTo(CastedDataConnector, true);
    }

    /// <summary>
    /// Applies the changes made in the control to the destination data connector.
    /// </summary>
    private void ApplyTo(ServiceNowDataConnector? dataConnector, bool includeSession)
    {
        if (dataConnector is null)
        {
            return;
        }

        dataConnector.AuthenticationType = AuthenticationType;
        dataConnector.InstanceUrl = InstanceUrl;
        // Only the settings of the selected type are copied, so values belonging to the other type
        // keep whatever the destination already held.
        if (IsBasicAuthentication)
        {
            dataConnector.Username = Username;
            dataConnector.UserPassword = UserPassword;
        }
        else
        {
            dataConnector.ClientId = ClientId;
            dataConnector.ClientSecret = ClientSecret;
            dataConnector.Scopes = Scopes;

            // Apply and Test pass true to carry the edited connector's session along; the
            // authorize request passes false because it needs only the form settings to start a
            // new login.
            if (includeSession)
            {
                dataConnector.OAuth2Session = CastedDataConnector!.OAuth2Session;
                dataConnector.WasAuthorized = CastedDataConnector.WasAuthorized;
                dataConnector.AccessDate = CastedDataConnector.AccessDate;
            }
        }
    }

    private async void ctlOAuthStatus_AuthorizeRequest(object sender, EventArgs e)
    {
        if (!IsAuthorizationCode)
        {
            return;
        }

        try
        {
            // A failed validation still falls through to the finally block, which re-enables the
            // status control and raises OnChanged.
            if (!Validate())
            {
                return;
            }

            // Cancels any earlier interactive attempt and swaps in a fresh token source, so the
            // new authenticator never receives an already-cancelled token.
            await _cts.CancelAsync();
            _cts.Dispose();
            _cts = new CancellationTokenSource();

            ctlOAuthStatus.IsEnabled = false;
            // The temporary connector gets the project and the current form values, so the OAuth2
            // configuration reflects unsaved edits rather than the stored connector.
            var connector = new ServiceNowDataConnector { Project = DataConnector.Project };
            ApplyTo(connector, false);
            var msauthConfiguration = connector.BuildOAuth2ClientConfiguration();
            _authenticator = new OAuth2Authenticator(connector.OAuth2Configuration, msauthConfiguration, _cts.Token);
            // The outcome arrives through these events rather than from the awaited call; the
            // handlers write into CastedDataConnector.
            _authenticator.OAuth2Authenticated += authenticator_OAuth2Authenticated;
            _authenticator.OAuth2ErrorOccured += authenticator_OAuth2ErrorOccured;
            await _authenticator.StartAuthenticateInteractiveAsync();
        }
        catch (OperationCanceledException)
        {
            // Do nothing
        }
        catch (Exception ex)
        {
            // Cancellation is swallowed above; any other failure is shown in a dialog owned by the
            // hosting window.
            ExceptionDialog.ShowException(ex, Res.err_Authenticating, Window.GetWindow(this));
        }
        finally
        {
            ctlOAuthStatus.IsEnabled = true;
            OnChanged(EventArgs.Empty);
        }
    }

    private void ctlOAuthStatus_CancelAuthorizationRequest(object sender, EventArgs e)
    {
        _cts?.Cancel();
        // Clearing the flag, date and session and then calling UpdateOAuthStatus unlocks the
        // settings fields again.
        CastedDataConnector!.WasAuthorized = false;
        CastedDataConnector.AccessDate = null;
        CastedDataConnector.OAuth2Session = null;
        UpdateOAuthStatus();
        OnChanged(EventArgs.Empty);
    }

    private void authenticator_OAuth2ErrorOccured(object? sender, OAuth2ErrorEventArgs e)
    {
        // Dispatcher.Invoke runs the update on the control's UI thread, whichever thread raises
        // the event.
        Dispatcher.Invoke(() =>
        {
            CastedDataConnector!.WasAuthorized = false;
            CastedDataConnector.AccessDate = null;
            CastedDataConnector.OAuth2Session = null;

            // Retryable errors only reset the authorization state; others are also reported to the
            // user.
            if (!e.CanRetry)
            {
                ExceptionDialog.ShowException(e.Error, Window.GetWindow(this));
            }

            UpdateOAuthStatus();
            OnChanged(EventArgs.Empty);
        });
    }

    private void authenticator_OAuth2Authenticated(object? sender, OAuth2AuthenticatedEventArgs e)
    {
        Dispatcher.Invoke(() =>
        {
            // The settings that produced the session are written into the edited connector
            // immediately, so they match the stored session even before Apply runs.
            CastedDataConnector!.AuthenticationType = ServiceNowAuthenticationType.OAuth2AuthorizationCode;
            CastedDataConnector.InstanceUrl = InstanceUrl;
            CastedDataConnector.ClientId = ClientId;
            CastedDataConnector.ClientSecret = ClientSecret;
            CastedDataConnector.Scopes = Scopes;
            CastedDataConnector.OAuth2Session = e.OAuth2Session;
            CastedDataConnector.WasAuthorized = true;
            CastedDataConnector.AccessDate = DateTime.Now;

            UpdateOAuthStatus();
            OnChanged(EventArgs.Empty);
        });
    }

    /// <summary>
    /// Tests the connection
    /// </summary>
    public override async Task Test()
    {
        if (!Validate())
        {
            return;
        }

        using var cts = new CancellationTokenSource();
        try
        {
            var dataConnector = new ServiceNowDataConnector();
            // The current session is included, so an authorization-code connector is tested with
            // the login that CanTest requires.
            ApplyTo(dataConnector, true);

            // The dialog receives cts, and the catch below swallows an OperationCanceledException
            // only when this source was cancelled; other cancellations go to the general handler.
            DialogLauncher.ShowBlockingDialog(Localize("Testing connection..."), cts, GetOwnerWindow(), 200);

            using (var driver = new ServiceNowDriver(dataConnector))
            {
                await driver.TestConnectionAsync(cts.Token);
            }

            // The blocking dialog is closed before the success message is shown.
            DialogLauncher.OnDialogClosed();
            MessageDialogs.ShowInformation(Localize(ConnectorsRes.loc_ConnectionTest_Success), this);
        }
        catch (OperationCanceledException) when (cts.IsCancellationRequested)
        {
                // Ignore this exception
        }
        catch (Exception x)
        {
            // The failure is logged as well as shown, and the blocking dialog is closed first so
            // the error dialog is not hidden behind it.
            Loggers.Connectors.Error(x, "Exception occurred in ServiceNowDataConnectorControl.");
            DialogLauncher.OnDialogClosed();
            ExceptionDialog.ShowException(x, ConnectorsRes.loc_ConnectionTest_NotSuccessful, Window.GetWindow(this));
        }
    }

    private void UpdateOAuthStatus()
    {
        if (CastedDataConnector is null)
        {
            return;
        }

        // Counts as authorized only when the type is authorization code, the flag is set and a
        // session exists; for example, switching the type to Basic reports unauthorized while
        // leaving the stored session untouched.
        var isAuthorized = IsAuthorizationCode && CastedDataConnector.WasAuthorized &&
                           CastedDataConnector.OAuth2Session is not null;
        ctlOAuthStatus.IsAuthorized = isAuthorized;
        ctlOAuthStatus.AuthorizedBy = isAuthorized ? CastedDataConnector.OAuth2Session!.AuthorizedBy : String.Empty;

        if (isAuthorized)
        {
            // AuthorizedOn is only set when authorized, so the control keeps its previous value
            // otherwise.
            ctlOAuthStatus.AuthorizedOn = CastedDataConnector.OAuth2Session!.AuthorizedOn;
        }

        ctlOAuthStatus.ShowStatus();
        SetAvailabilityOfControls();
    }

    /// <summary>
    /// Changing the type reruns visibility and status so fields and authorization state match the
    /// new selection.
    /// </summary>
    private void cboAuthenticationType_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        SetAvailabilityOfControls();
        UpdateOAuthStatus();
        OnChanged(EventArgs.Empty);
    }

    private void CtlScopes_OnItemsChanged(object? sender, EventArgs e)
    {
        SetAvailabilityOfControls();
    }

    private ServiceNowAuthenticationType AuthenticationType
    {
        // Reads and writes go through the combo box, so AuthenticationType always reflects the
        // current selection rather than a cached value.
        get => cboAuthenticationType.SelectedEnumValue<ServiceNowAuthenticationType>();
        set => cboAuthenticationType.Initialize(value);
    }

    private string InstanceUrl
    {
        // Text fields are trimmed on read; the password boxes below are returned as typed.
        get => txtInstanceUrl.Text.Trim();
        set => txtInstanceUrl.Text = value;
    }

    private string Username
    {
        get => txtUsername.Text.Trim();
        set => txtUsername.Text = value;
    }

    private string UserPassword
    {
        get => pwdUserPassword.Password;
        set => pwdUserPassword.Password = value;
    }

    private string ClientId
    {
        get => txtClientId.Text.Trim();
        set => txtClientId.Text = value;
    }

    private string ClientSecret
    {
        get => pwdClientSecret.Password;
        set => pwdClientSecret.Password = value;
    }

    private StringCollection Scopes
    {
        // The scope list is read from and written to the scope control on each access.
        get => ctlScopes.GetItems();
        set => ctlScopes.SetItems(value);
    }

    /// <summary>
    /// Replaced on each authorize attempt and cancelled by the cancel request; starting with an
    /// instance gives the first CancelAsync call a source to cancel.
    /// </summary>
    private CancellationTokenSource _cts = new();
        private OAuth2Authenticator? _authenticator;

}
