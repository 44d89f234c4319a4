/*
 * Edits a Microsoft Dataverse data connector. ShowProperties copies the connector's URL, client id
 * and tenant into the form, Validate checks the form, and Apply writes the form back. Authorize
 * copies the form onto the connector, runs an interactive Azure AD sign-in, and stores the
 * returned MSAL string and issue date on the connector and in its mutable state. Reset revokes the
 * token and clears the connector. Test probes the connection with a throwaway connector under a
 * blocking dialog. Test and Authorize share one CancellationTokenSource, which Cancel stops, and
 * both sign-in paths finish by refreshing the controls and the status banner.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Logging;
using Morph.CSContracts.MutableStates;
using Morph.DataDrivers.Common.Azure;
using Morph.DataDrivers.Common.Azure.Model;
using Morph.DataDrivers.MicrosoftDataverse;
using Morph.Wpf.Common.Auth;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.DataConnectors
{
    /// <summary>
    /// Interaction logic for MicrosoftDataverseDataConnectorControl.xaml
    /// </summary>
    internal partial class MicrosoftDataverseDataConnectorControl : DataConnectorEditor
    {
        /// <summary>
        /// Test and Authorize both cancel the previous source before creating a new one, so Cancel
        /// acts on the most recently started operation.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Set once, from the scope entry created in InitOAuthScopeSelector.
        /// </summary>
        private AccessScopeVm _defaultScope;

        public MicrosoftDataverseDataConnectorControl()
        {
            InitializeComponent();
            InitOAuthScopeSelector();
        }

        private void InitOAuthScopeSelector()
        {
            // Builds the scope list in ScopesControl with one preselected entry, keyed by the
            // resource name and shown with its localized label and admin-consent note.
            AccessScopeListBuilder.Create(ScopesControl)
                .AddSelectedScope(
                    out var defaultScope,
                    nameof(Properties.Resources.scope_default_user_impersonation),
                    Localize(nameof(Properties.Resources.scope_default_user_impersonation)),
                    Localize(nameof(Properties.Resources.scope_default_user_impersonation_require_admin)))
                .ApplyScopes();

            _defaultScope = defaultScope;
        }

        /// <summary>
        /// Null when the edited connector is of another type; ShowProperties and ApplyTo return
        /// early in that case.
        /// </summary>
        private MicrosoftDataverseDataConnector CastedDataConnector => DataConnector as MicrosoftDataverseDataConnector;
        /// <summary>
        /// The property pattern is false for a null connector, so Test is offered only after a
        /// successful authorization.
        /// </summary>
        public override bool CanTest => CastedDataConnector is {WasAuthorized: true};

        public override void ShowProperties()
        {
            if (CastedDataConnector == null)
                return;

            Url = CastedDataConnector.Url;
            // With the default client id the box is left unticked and the client id text box keeps
            // whatever it already holds.
            UseCustomClientId = !CastedDataConnector.IsDefaultClientId;

            if (UseCustomClientId)
                ClientId = CastedDataConnector.ClientId;

            Tenant = CastedDataConnector.Tenant;
            SetAvailabilityOfControls();
            ShowStatus();
        }

        public override bool Validate()
        {
            // The URL is the only field that is always required.
            if (!this.txtUrl.ValidateInput(Properties.Resources.the_dataverse_url_must_be_specified, false, null, false))
                return false;

            if (UseCustomClientId)
            {
                if (!this.txtClientId.ValidateInput(Properties.Resources.the_azure_app_client_id_reminder, false, SelectOptionsTab, false))
                    return false;

                // Besides being non-empty, a custom client id must parse as a GUID, such as the
                // hyphenated 8-4-4-4-12 form. On failure the options tab is selected and the box
                // focused before the error is shown.
                if (!Guid.TryParse(ClientId, out _))
                {
                    SelectOptionsTab();
                    txtClientId.Focus();
                    MessageDialogs.ShowError(Localize(nameof(Properties.Resources.the_azure_app_client_id_must_be_a_valid_guid)), this);
                    return false;
                }
            }

            // tenant is optional
            return true;
        }

        public override void Apply()
        {
            ApplyTo(CastedDataConnector);
        }

        public override void Cancel()
        {
            // Does nothing before any Test or Authorize has started.
            _cts?.Cancel();
        }

        private void ApplyTo(MicrosoftDataverseDataConnector dataConnector)
        {
            if (dataConnector == null)
                return;

            dataConnector.Url = Url;
            // An unticked box writes the default client id and discards the text box contents.
            dataConnector.ClientId = (UseCustomClientId) ? ClientId : MicrosoftDataverseDataConnector.DefaultClientId;
            dataConnector.Tenant = Tenant;
        }

        public override async Task Test()
        {
            // Tests a fresh connector so the form's unapplied edits are tried without changing the
            // edited connector. The MSAL string is copied because only the edited connector holds
            // the sign-in.
            MicrosoftDataverseDataConnector dc = new();
            ApplyTo(dc);
            dc.MsalString = CastedDataConnector.MsalString;

            // Checked on the copy after the MSAL string is set, so a connector that is not
            // authorized stops here before any dialog opens.
            if (!dc.WasAuthorized)
            {
                MessageDialogs.ShowError(Localize(nameof(Properties.Resources.test_aborted_as_the_connector_is_not_yet_authorized)), this);
                return;
            }

            Cancel();
            _cts = new CancellationTokenSource();
            DialogLauncher.ShowBlockingDialog(Localize(nameof(Properties.Resources.testing_the_connection)), _cts, GetOwnerWindow(), 200);

            // A cancellation is ignored only when this source was cancelled. Any other
            // OperationCanceledException reaches the general handler and is logged.
            try
            {
                await MicrosoftDataverseAuthenticator.TestConnectionAsync(dc, _cts.Token);
                // On success and on failure the blocking dialog is closed before the result
                // message appears. The cancellation path shows no message.
                DialogLauncher.OnDialogClosed();
                MessageDialogs.ShowInformation(Localize(nameof(Properties.Resources.testing_the_connection_succeeded)), this);
            }
            catch (OperationCanceledException) when (_cts.IsCancellationRequested)
            {
            }
            catch (Exception e)
            {
                Loggers.Connectors.Error(e, "MicrosoftDataverseAuthenticator.TestAuthenticationAsync - Test");
                DialogLauncher.OnDialogClosed();
                ExceptionDialog.ShowException(e, Properties.Resources.testing_the_connection_failed, Window.GetWindow(this));
            }
        }

        /// <summary>
        /// Returns true only when the sign-in and the state storage both succeed. A validation
        /// failure returns false before the connector or the controls are touched.
        /// </summary>
        private async Task<bool> Authorize()
        {
            if (!Validate())
                return false;

            try
            {
                Cancel();
                _cts = new CancellationTokenSource();
                // Applied before the sign-in so the request uses the client id and tenant just
                // typed. These values stay on the connector even if the sign-in fails.
                ApplyTo(CastedDataConnector);

                AzureAdAuthenticationResult result = await MicrosoftDataverseAuthenticator.AuthenticateInteractiveAsync(
                    CastedDataConnector,
                    new AzureAdAuthenticationRequest
                    {
                        ClientId = CastedDataConnector.ClientId,
                        Tenant = CastedDataConnector.Tenant,
                        Scopes = CastedDataConnector.Scopes
                    },
                    WpfAzureInteractiveAuthFeature.Instance,
                    _cts.Token);

                // The result is stored both on the connector and in its mutable state. ShowStatus
                // reads the mutable state first and falls back to the connector's IssueDate.
                CastedDataConnector.MsalString = result.MsalString;
                CastedDataConnector.IssueDate = result.IssueDate;

                await CastedDataConnector.SetMutableStateAsync(new MsalMutableState
                {
                    MsalString = result.MsalString,
                    IssueDate = result.IssueDate
                }, _cts.Token);
                
                CastedDataConnector.UserPrincipalName = result.UserPrincipalName;
                // Raised only after the state has been stored, so listeners see the complete
                // sign-in.
                OnChanged(EventArgs.Empty);
                return true;
            }
            catch (OperationCanceledException)
            {
                // user cancel
            }
            catch (Exception e)
            {
                ExceptionDialog.ShowException(e, Properties.Resources.authorization_failed, Window.GetWindow(this));
            }
            finally
            {
                // Runs on success, cancellation and failure, so the buttons and the banner always
                // follow the connector's current WasAuthorized.
                SetAvailabilityOfControls();
                ShowStatus();
            }

            return false;
        }

        /// <summary>
        /// Revokes the token before clearing the connector. If revocation throws, the connector is
        /// not reset and the error is shown, but the controls are still refreshed.
        /// </summary>
        private async void Reset()
        {
            try
            {
                Cancel();
                await MicrosoftDataverseAuthenticator.RevokeTokenAsync(CastedDataConnector);
                CastedDataConnector.Reset();
                OnChanged(EventArgs.Empty);
            }
            catch (Exception e)
            {
                ExceptionDialog.ShowException(e, Properties.Resources.reset_failed, Window.GetWindow(this));
            }
            finally
            {
                SetAvailabilityOfControls();
                ShowStatus();
            }
        }

        private void SetAvailabilityOfControls()
        {
            // While authorized, the client id and tenant settings are locked and only Reset is
            // visible. When signed out, Authorize is shown, and the client id box is editable only
            // while the custom box is ticked. The URL box is never affected.
            WpfUtil.EnableControls(!CastedDataConnector.WasAuthorized, this.chkUseCustomClientId, this.txtTenant);
            WpfUtil.EnableControls(!CastedDataConnector.WasAuthorized && UseCustomClientId, this.txtClientId);
            WpfUtil.SetVisibility(CastedDataConnector.WasAuthorized, this.btnReset);
            WpfUtil.SetVisibility(!CastedDataConnector.WasAuthorized, this.btnAuthorize);
        }

        private void SelectOptionsTab()
        {
            this.tabControl.SelectedItem = tbiOptions;
        }

        private async void ShowStatus()
        {
            if (CastedDataConnector.WasAuthorized)
            {
                var mutableState = await CastedDataConnector.GetMutableStateAsync<MsalMutableState>(true, CancellationToken.None);
                // prefer live state (is the general concept), fallback to data connector (for backward compatibility)
                DateTime? issueDate = mutableState?.IssueDate ?? CastedDataConnector.IssueDate;
                
                string status = (issueDate != null)
                    ? string.Format(Localize(nameof(Properties.Resources.you_are_signed_in_as_x_x)),
                        CastedDataConnector.UserPrincipalName,
                        issueDate.Value.ToShortDateString())
                    : string.Format(Localize(nameof(Properties.Resources.you_are_signed_in_as_x)), CastedDataConnector.UserPrincipalName);

                this.tbStatus.Text = status;
                // The brushes are looked up by keys taken from the names of the resource
                // properties.
                this.bdrStatus.Background = (Brush) FindResource(nameof(Properties.Resources.DataverseStatus_Ok_Background));
                this.bdrStatus.BorderBrush = (Brush) FindResource(nameof(Properties.Resources.DataverseStatus_Ok_BorderBrush));
            }
            else
            {
                this.tbStatus.Text = Localize(nameof(Properties.Resources.you_are_signed_out));
                this.bdrStatus.Background = (Brush) FindResource(nameof(Properties.Resources.DataverseStatus_None_Background));
                this.bdrStatus.BorderBrush = (Brush) FindResource(nameof(Properties.Resources.DataverseStatus_None_BorderBrush));
            }
        }

        private void btnAuthorize_Click(object sender, RoutedEventArgs e)
        {
            // The returned task is not awaited; Authorize catches its own errors and refreshes the
            // controls itself.
            Authorize();
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            Reset();
        }

        private void chkUseCustomClientId_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            // Toggling the box decides again whether the client id text box is enabled.
            SetAvailabilityOfControls();
        }

        private bool UseCustomClientId
        {
            get => this.chkUseCustomClientId.IsChecked.Value;
            set => this.chkUseCustomClientId.IsChecked = value;
        }

        private string Url
        {
            // The getters trim the text, so ApplyTo and the GUID check see values without
            // surrounding spaces. The setters store values as given.
            get => this.txtUrl.Text.Trim();
            set => this.txtUrl.Text = value;
        }

        private string ClientId
        {
            get => this.txtClientId.Text.Trim();
            set => this.txtClientId.Text = value;
        }

        private string Tenant
        {
            get => this.txtTenant.Text.Trim();
            set => this.txtTenant.Text = value;
        }

        /// <summary>
        /// Refreshes the controls and the status, then marks the editor as changed.
        /// </summary>
        private void CboAuthorization_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetAvailabilityOfControls();
            ShowStatus();
            OnChanged(EventArgs.Empty);
        }
    }
}
