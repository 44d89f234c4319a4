/*
 * Edits a OneDrive connector hosted in a capsule, whose settings come from interactive OAuth
 * sign-in rather than typed fields. Authorize builds a request from the connector's client id,
 * tenant and scopes, copies the returned token string, issue date and user name onto the connector
 * and also pushes them as mutable state. Reset revokes the token and clears the connector. One
 * cancellation source is shared by sign-in and testing, and each new operation cancels the
 * previous one first. After either button, the status text and buttons are refreshed from
 * WasAuthorized and from whether the host can authorize.
 */
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.MutableStates;
using Morph.DataDrivers.Common.Azure.Model;
using Morph.DataDrivers.OneDrive;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Auth;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.DataConnectors.Capsules;

/// <summary>
/// Capsule-hosted OneDrive connector control. OAuth2 via the
/// existing <see cref="OneDriveAuthenticator"/>; same test logic as OneDriveDataConnectorControl.
/// </summary>
[TypeBinding(typeof(OneDriveDataConnector), "msal-oauth2")]
internal partial class OneDriveCapsuleControl : DataConnectorEditor
{
    /// <summary>
    /// Shared by sign-in and test; Cancel signals whichever of them started last.
    /// </summary>
    private CancellationTokenSource? _cts;

    public OneDriveCapsuleControl()
    {
        InitializeComponent();
    }

    private OneDriveDataConnector? CastedDataConnector => DataConnector as OneDriveDataConnector;

    /// <summary>
    /// False when there is no context helper, which disables both buttons and shows the
    /// host-unavailable hint.
    /// </summary>
    private bool CanAuthorize => GetContextHelper()?.CanAuthorize() ?? false;

    /// <summary>
    /// Testing is offered only after a sign-in has been recorded on the connector.
    /// </summary>
    public override bool CanTest => CastedDataConnector?.WasAuthorized == true;

    public override Task Test()
    {
        // Cancels any running sign-in or earlier test before a fresh source replaces _cts.
        Cancel();
        _cts = new CancellationTokenSource();
        return OneDriveDataConnectorControl.RunTestAsync(CastedDataConnector!, this, _cts);
    }

    public override void ShowProperties()
    {
        ShowStatus();
        RefreshButtons();
    }

    public override bool Validate()
    {
        return true;
    }

    /// <summary>
    /// Nothing to copy here: sign-in and reset write to the connector directly as they happen.
    /// </summary>
    public override void Apply()
    {
    }

    public override void Cancel()
    {
        _cts?.Cancel();
    }

    private async void btnAuthorize_Click(object sender, RoutedEventArgs e)
    {
        if (CastedDataConnector == null)
        {
            return;
        }
        if (!CanAuthorize)
        {
            MessageDialogs.ShowError(MorphStrings.MorphAuthConnectorSetupCapsuleHostUnavailable, Window.GetWindow(this));
            return;
        }
        try
        {
            Cancel();
            _cts = new CancellationTokenSource();
            var request = new AzureAdAuthenticationRequest
            {
                ClientId = CastedDataConnector.ClientId,
                Tenant = CastedDataConnector.Tenant,
                Scopes = CastedDataConnector.Scopes
            };
            var result = await OneDriveAuthenticator.AuthenticateInteractiveAsync(request, WpfAzureInteractiveAuthFeature.Instance, _cts.Token);
            CastedDataConnector.MsalString = result.MsalString;
            CastedDataConnector.IssueDate = result.IssueDate;
            CastedDataConnector.UserPrincipalName = result.UserPrincipalName;
            // Built only after the connector's own properties are set. A cancellation during this
            // await also skips OnChanged.
            var mutableState = new MsalMutableState
            {
                MsalString = result.MsalString,
                IssueDate = result.IssueDate
            };
            await CastedDataConnector.SetMutableStateAsync(mutableState, _cts.Token);
            OnChanged(EventArgs.Empty);
        }
        catch (OperationCanceledException)
        {
            // No auth state changes.
        }
        catch (Exception ex)
        {
            ExceptionDialog.ShowException(ex, MorphStrings.WpfResourcesConnectorSetupSettingsAutorized, Window.GetWindow(this));
        }
        finally
        {
            // Runs after success, cancellation or error, so the status and buttons always reflect
            // the connector's current state.
            ShowStatus();
            RefreshButtons();
        }
    }

    private async void btnReset_Click(object sender, RoutedEventArgs e)
    {
        if (CastedDataConnector == null)
        {
            return;
        }
        if (!CanAuthorize)
        {
            MessageDialogs.ShowError(MorphStrings.MorphAuthConnectorSetupCapsuleHostUnavailable, Window.GetWindow(this));
            return;
        }
        try
        {
            // Stops any sign-in in progress. The revoke call takes no token, so no new source is
            // created.
            Cancel();
            await OneDriveAuthenticator.RevokeTokenAsync(CastedDataConnector);
            // Reached only if revoking did not throw. On failure the connector keeps its
            // authorization.
            CastedDataConnector.Reset();
            OnChanged(EventArgs.Empty);
        }
        catch (Exception ex)
        {
            ExceptionDialog.ShowException(ex, MorphStrings.WpfResourcesConnectorSetupSettingsDeauthorized, Window.GetWindow(this));
        }
        finally
        {
            ShowStatus();
            RefreshButtons();
        }
    }

    private void ShowStatus()
    {
        if (CastedDataConnector == null)
        {
            tbStatus.Text = string.Empty;
            return;
        }
        // The user principal name is appended directly to the authorized text; no separator is
        // added here.
        tbStatus.Text = CastedDataConnector.WasAuthorized
            ? MorphStrings.MorphAuthConnectorSetupCapsuleAuthorized + CastedDataConnector.UserPrincipalName
            : MorphStrings.MorphAuthConnectorSetupCapsuleNotAuthorized;
    }

    private void RefreshButtons()
    {
        bool authorized = CastedDataConnector?.WasAuthorized == true;
        // Exactly one of Reset and Authorize is visible. Whichever is shown stays disabled while
        // the host cannot authorize.
        WpfUtil.SetVisibility(authorized, new UIElement[] { btnReset });
        WpfUtil.SetVisibility(!authorized, new UIElement[] { btnAuthorize });
        btnAuthorize.IsEnabled = CanAuthorize;
        btnReset.IsEnabled = CanAuthorize;
        tbPermissionHint.Text = CanAuthorize ? string.Empty : MorphStrings.MorphAuthConnectorSetupCapsuleHostUnavailable;
    }
}
