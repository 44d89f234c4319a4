/*
 * Edits a connector that signs in through Azure AD and keeps an MSAL token string. ShowProperties
 * copies the connector's client id and tenant into the form, Validate checks them, and Apply
 * writes them back through ApplyTo. Authorize runs an interactive sign-in, stores the token on the
 * connector and as its mutable state, and Reset revokes and clears it. Test checks a throwaway
 * copy built from the current form values plus the stored token. All long operations share _cts:
 * each cancels the previous one first, and WasAuthorized decides which controls are editable and
 * which status is shown.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Logging;
using Morph.CSContracts.MutableStates;
using Morph.DataDrivers.Common.Azure.Model;
using Morph.DataDrivers.OData;
using Morph.DataServices;
using Morph.Server.Sdk.Helper;
using Morph.Wpf.Common.Auth;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.DataConnectors
{
  internal partial class MicrosoftODataConnectorControl
  {
    /// <summary>
    /// Token source of the latest Test or Authorize call; Cancel cancels it and each of those calls
    /// replaces it, so only the most recent operation can be cancelled from here.
    /// </summary>
    private CancellationTokenSource _cts;
    /// <summary>
    /// Receives the scope entry that the builder adds as selected.
    /// </summary>
    private AccessScopeVm _defaultScope;

    public MicrosoftODataConnectorControl()
    {
      InitializeComponent();
      // Runs after InitializeComponent because ScopesControl is a named element that only exists
      // once the XAML is loaded.
      InitOAuthScopeSelector();
    }

    private void InitOAuthScopeSelector() =>
      AccessScopeListBuilder.Create(ScopesControl)
        .AddSelectedScope(out _defaultScope, Labels.General_Office365, Localize(Labels.General_Office365), Localize(Labels.AzureAd_SharePoint_Sign))
        .ApplyScopes();

    /// <inheritdoc/>
    public override bool CanTest => CastedDataConnector is not null && CastedDataConnector.WasAuthorized;

    /// <inheritdoc cref="DataConnectorEditor.ShowProperties"/>
    public override void ShowProperties()
    {
      if (CastedDataConnector is not null)
      {
        // The checkbox is ticked only for a non-default client id, and the text box is filled only
        // then.
        UseCustomClientId = !CastedDataConnector.IsDefaultClientId;
        if (UseCustomClientId)
        {
          ClientId = CastedDataConnector.ClientId;
        }

        Tenant = CastedDataConnector.Tenant;

        SetAvailabilityOfControls();
        ShowStatus();
      }
    }

    /// <inheritdoc cref="DataConnectorEditor.Validate"/>
    public override bool Validate()
    {
      // Checks run only for a custom client id: an empty box fails ValidateInput, and a value such
      // as "abc" fails Guid.TryParse, which switches to the options tab, focuses the box and shows
      // an error.
      if (UseCustomClientId)
      {
        if (!txtClientId.ValidateInput(Labels.AzureAd_ClientId, false, SelectOptionsTab, false))
        {
          return false;
        }

        if (!Guid.TryParse(ClientId, out _))
        {
          SelectOptionsTab();
          txtClientId.Focus();
          MessageDialogs.ShowError(Localize(Labels.ValidationMsg_1151), this);
          return false;
        }
      }
      return true;
    }

    /// <inheritdoc cref="DataConnectorEditor.Apply"/>
    public override void Apply() => ApplyTo(CastedDataConnector);

    /// <inheritdoc cref="DataConnectorEditor.Cancel"/>
    public override void Cancel() => _cts?.Cancel();

    /// <summary>
    /// Apply properties to specified data connector <paramref name="dataConnector"/>.
    /// </summary>
    private void ApplyTo(MicrosoftODataConnector? dataConnector)
    {
      if (dataConnector is null)
      {
        return;
      }
      // With the checkbox cleared, any text left in the client id box is ignored and the default
      // id is stored.
      dataConnector.ClientId = UseCustomClientId ? ClientId : MicrosoftODataConnector.DefaultClientId;
      dataConnector.Tenant = Tenant;
    }

    /// <inheritdoc/>
    public override async Task Test()
    {
      // A fresh connector lets unapplied form edits be tested without changing the edited one;
      // only the stored token is copied over, and authorization is judged on this copy.
      var dataConnector = new MicrosoftODataConnector();
      ApplyTo(dataConnector);
      dataConnector.MsalString = CastedDataConnector.MsalString;
      if (!dataConnector.WasAuthorized)
      {
        MessageDialogs.ShowError(Localize(Labels.MicrosoftODataConnectorNotAuthorized_0055), this);
        return;
      }
      // Cancels any running operation before its token source is replaced.
      Cancel();
      _cts = new CancellationTokenSource();
      DialogLauncher.ShowBlockingDialog(Localize(Labels.MicrosoftODataConnectorAuthorizing_0056), _cts, GetOwnerWindow(), 200);
      // A cancellation thrown after the token was cancelled ends the test silently. Any other
      // error is logged, the blocking dialog is closed and the error is shown. The dialog is also
      // closed on success before the success message.
      try
      {
        await MicrosoftODataAuthenticator.TestConnectionAsync(dataConnector, _cts.Token);
        DialogLauncher.OnDialogClosed();
        MessageDialogs.ShowInformation(Localize(Labels.MicrosoftODataConnectorShouldWork_0057), this);
      }
      catch (OperationCanceledException) when (_cts.IsCancellationRequested) {}
      catch (Exception exc)
      {
        Loggers.Connectors.Error(exc, "Testing OData connection.");
        DialogLauncher.OnDialogClosed();
        ExceptionDialog.ShowException(exc, Labels.MicrosoftODataConnectorNotWorking_0059, Window.GetWindow(this));
      }
    }

    /// <summary>
    /// Returns true only after sign-in and storing the token succeed; a failed validation, a
    /// cancellation or an error returns false. Every path except a failed validation refreshes the
    /// controls and the status in finally.
    /// </summary>
    private async Task<bool> Authorize()
    {
      if (!Validate())
      {
        return false;
      }

      try
      {
        Cancel();
        _cts = new CancellationTokenSource();
        // Form values are applied first so the sign-in request reads the current client id and
        // tenant.
        ApplyTo(CastedDataConnector);
        var authenticationResult =
          await MicrosoftODataAuthenticator.AuthenticateInteractiveAsync(
            new AzureAdAuthenticationRequest
            {
              ClientId = CastedDataConnector.ClientId,
              Tenant = CastedDataConnector.Tenant, 
              Scopes = CastedDataConnector.Scopes
            },
            WpfAzureInteractiveAuthFeature.Instance, 
            _cts.Token);
        CastedDataConnector.MsalString = authenticationResult.MsalString;
        CastedDataConnector.IssueDate = authenticationResult.IssueDate;
        // The token is also saved as mutable state; ShowStatus reads it back to pick up a newer
        // issue date.
        await CastedDataConnector.SetMutableStateAsync(new MsalMutableState
        {
          MsalString = authenticationResult.MsalString,
          IssueDate = authenticationResult.IssueDate
        }, _cts.Token);
        CastedDataConnector.UserPrincipalName = authenticationResult.UserPrincipalName;
        OnChanged(EventArgs.Empty);
        return true;
      }
      catch (OperationCanceledException) {}
      catch (Exception exc)
      {
        ExceptionDialog.ShowException(exc, Labels.AzureOAuth2_AuthenticationFail_0051, Window.GetWindow(this));
      }
      finally
      {
        SetAvailabilityOfControls();
        ShowStatus();
      }
      return false;
    }

    /// <summary>
    /// Exceptions are caught here because this method is async void. If revoking throws, the
    /// connector is not reset, but the controls and status are still refreshed.
    /// </summary>
    private async void Reset()
    {
      try
      {
        Cancel();
        await MicrosoftODataAuthenticator.RevokeTokenAsync(CastedDataConnector);
        CastedDataConnector.Reset();
        OnChanged(EventArgs.Empty);
      }
      catch (Exception exc) { ExceptionDialog.ShowException(exc, Labels.AzureAd_CannotTokenAuthenticate_0547, Window.GetWindow(this)); }
      finally
      {
        SetAvailabilityOfControls();
        ShowStatus();
      }
    }

    /// <summary>
    /// Depending on current authorization choice, enables and disables some controls of the form.
    /// </summary>
    private void SetAvailabilityOfControls()
    {
      // While authorized, the checkbox and tenant are locked. The client id box is editable only
      // when not authorized and the checkbox is ticked. The Authorize and Reset buttons are never
      // visible together.
      WpfUtil.EnableControls(!CastedDataConnector.WasAuthorized, chkUseCustomClientId, txtTenant);
      WpfUtil.EnableControls(!CastedDataConnector.WasAuthorized && UseCustomClientId, txtClientId);
      WpfUtil.SetVisibility(CastedDataConnector.WasAuthorized, btnReset);
      WpfUtil.SetVisibility(!CastedDataConnector.WasAuthorized, btnAuthorize);
    }

    private void SelectOptionsTab() => tabControl.SelectedItem = tbiOptions;

    /// <summary>
    /// Sets status bar information.
    /// </summary>
    private async void ShowStatus()
    {
      string status;
      if (CastedDataConnector.WasAuthorized)
      {
        // Stored state is looked up only when the connector has an issue date. A stored non-null
        // date then replaces the connector's own.
        var lastMsalMutableState = CastedDataConnector.IssueDate is null
          ? null
          : await CastedDataConnector.GetMutableStateAsync<MsalMutableState>(allowCache: true, CancellationToken.None);
        if (lastMsalMutableState is not null && lastMsalMutableState.IssueDate is not null)
        {
          CastedDataConnector.IssueDate = lastMsalMutableState.IssueDate;
        }

        // With a date, the status shows the user and the short date, for example the user plus
        // "3/14/2024"; otherwise it shows only the user.
        status = CastedDataConnector.IssueDate is not null
          ? string.Format(Localize(Labels.AzureOAuth2_Status2_0053), CastedDataConnector.UserPrincipalName, CastedDataConnector.IssueDate.Value.ToShortDateString())
          : string.Format(Localize(Labels.AzureOAuth2_Status1_0054), CastedDataConnector.UserPrincipalName);
        tbStatus.Text = status;
        bdrStatus.Background = (Brush)FindResource(resourceKey: "link-valid-bkgrnd");
        bdrStatus.BorderBrush = (Brush)FindResource(resourceKey: "link-valid-border");
      }
      else
      {
        tbStatus.Text = Localize(Labels.AzureOAuth2_Status3_0055);
        bdrStatus.Background = (Brush)FindResource(resourceKey: "link-invalid-bkgrnd");
        bdrStatus.BorderBrush = (Brush)FindResource(resourceKey: "link-invalid-border");
      }
    }

    /// <summary>
    ///   <b>Authorize</b> button event handler.
    /// </summary>
    /// <param name="sender">Event source.</param>
    /// <param name="e">Event data.</param>
    private void btnAuthorize_Click(object sender, System.Windows.RoutedEventArgs e) => Authorize();

    /// <summary>
    ///   <b>Reset</b> button event handler.
    /// </summary>
    /// <param name="sender">Event source.</param>
    /// <param name="e">Event data.</param>
    private void btnReset_Click(object sender, System.Windows.RoutedEventArgs e) => Reset();

    /// <summary>
    ///   <b>UseCustomClientId</b> check button event handler.
    /// </summary>
    /// <param name="sender">Event source.</param>
    /// <param name="e">Event data.</param>
    private void chkUseCustomClientId_CheckedUnchecked(object sender, System.Windows.RoutedEventArgs e) =>
      SetAvailabilityOfControls();

    /// <summary>
    /// Assumes the checkbox is never in the indeterminate state, since a null IsChecked would throw
    /// here.
    /// </summary>
    private bool UseCustomClientId
    {
      get => chkUseCustomClientId.IsChecked!.Value;
      set => chkUseCustomClientId.IsChecked = value;
    }

    private string ClientId
    {
      // The getters trim whitespace and the setters store the text as given, so " abc " reads back
      // as "abc".
      get => txtClientId.Text.Trim();
      set => txtClientId.Text = value;
    }

    private string Tenant
    {
      get => txtTenant.Text.Trim();
      set => txtTenant.Text = value;
    }

    /// <summary>
    /// Refreshes control states and status, then raises a change notification.
    /// </summary>
    private void CboAuthorization_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      SetAvailabilityOfControls();
      ShowStatus();
      OnChanged(EventArgs.Empty);
    }

    /// <summary>
    /// Null when no connector is set or it is of another type.
    /// </summary>
    private MicrosoftODataConnector? CastedDataConnector =>
      DataConnector as MicrosoftODataConnector;
  }
}
