/*
 * Edits the settings of a Qlik Cloud data connector in a WPF form, with text boxes, a password box
 * and a custom-credentials checkbox that map onto the connector's tenant, client id, secret and
 * redirect URI. ShowProperties loads the connector into the form, Validate checks it, and Apply
 * writes it back through ApplyTo. Interactive OAuth2 authorization and the connection test each
 * build a temporary connector from the form, so the working connector is not changed by unsaved
 * edits. Only the authentication callbacks, the cancel-authorization handler and the test's final
 * state copy write session data back to the working connector. Authorization, test and
 * cancel-authorization share one CancellationTokenSource field: each cancels the previous source
 * before creating a new one.
 */
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Logging;
using Morph.CSContracts.OAuth2;
using Morph.DataDrivers.OAuth2;
using Morph.Wpf.Common.Utils;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Views;

namespace Morph.DataConnectors
{
    /// <summary>
    /// Interaction logic for QlikCloudDataConnectorControl.xaml
    /// </summary>
    internal partial class QlikCloudDataConnectorControl
    {
        /// <summary>
        /// Cancel() signals whatever source is current, so starting a new operation also stops one
        /// that is still running.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Holds the most recent authenticator, whose events are wired to the handlers below.
        /// </summary>
        private Morph.DataDrivers.OAuth2.OAuth2Authenticator _authenticator;
        public QlikCloudDataConnectorControl()
        {
            this.InitializeComponent();

            this.txtTenant.SetPlaceholder("ExampleTenant");
        }

        /// <summary>
        /// Null when the base DataConnector is some other type. ShowProperties and ApplyTo check
        /// for this, but the status and authorization methods read it without a check.
        /// </summary>
        private QlikCloudDataConnector CastedDataConnector => DataConnector as QlikCloudDataConnector;

        public override bool CanTest => true;

        public override void ShowProperties()
        {
            if (CastedDataConnector is null)
                return;

            // The stored client id and secret are loaded only when the connector does not use the
            // default client id. Otherwise the fields keep their current text and are hidden by
            // SetAvailabilityOfControls.
            this.UseCustomClientId = !CastedDataConnector.IsDefaultClientId;
            if (this.UseCustomClientId)
            {
                this.ClientID = CastedDataConnector.ClientId;
                this.ClientSecret = CastedDataConnector.ClientSecret;
            }

            this.TenantUrl = CastedDataConnector.TenantUrl;
            this.RedirectURI = CastedDataConnector.RedirectURI;

            SetAvailabilityOfControls();
            ShowStatusAndAccessDate();
        }

        /// <summary>
        /// Stops at the first failing field. The credential fields are checked only when custom
        /// credentials are ticked, and they pass SelectOptionsTab so that a failure brings the
        /// options tab forward. The tenant check passes null, so no tab is switched.
        /// </summary>
        public override bool Validate()
        {
            // validate options before connection test
            if (this.UseCustomClientId)
            {
                if (!txtClientId.ValidateInput("Client Id", false, SelectOptionsTab, false))
                    return false;

                if (!txtRedirectUri.ValidateInput("Redirect Url", false, SelectOptionsTab, false))
                    return false;

                if (!ValidationHelper.ValidatePasswordBox(pwdClientSecret, Localize("Client secret"), SelectOptionsTab))
                    return false;
            }

            if (!txtTenant.ValidateInput("Tenant Url", false, null, false))
                return false;

            return true;
        }

        private void SelectOptionsTab()
        {
            TabControl.SelectedItem = tbiOptions;
        }

        public override void Apply()
        {
            // apply changes to the working dataConnector object
            // validation will happen prior and will prevent client from apply changes if validation failed
            ApplyTo(this.CastedDataConnector);
        }

        /// <summary>
        /// When the checkbox is unticked, the TordaNix constants are written instead of the hidden
        /// field values. With includeSession, the session, authorization flag and access date are
        /// copied from the working connector. Test uses this so its clone can reuse the existing
        /// authorization, while the authorization flow leaves it out.
        /// </summary>
        private void ApplyTo(
            QlikCloudDataConnector dataConnector,
            bool includeSession = false)
        {
            if (dataConnector is null)
                return;

            dataConnector.ClientId = this.UseCustomClientId ? this.ClientID : QlikCloudDataConnector.TordaNixClientId;
            dataConnector.ClientSecret = this.UseCustomClientId ? this.ClientSecret : QlikCloudDataConnector.TordaNixClientSecret;
            dataConnector.RedirectURI = this.UseCustomClientId ? this.RedirectURI : QlikCloudDataConnector.TordaNixRedirectURI;
            dataConnector.TenantUrl = this.TenantUrl;

            if (includeSession)
            {
                dataConnector.OAuth2Session = this.CastedDataConnector.OAuth2Session;
                dataConnector.WasAuthorized = this.CastedDataConnector.WasAuthorized;
                dataConnector.AccessDate = this.CastedDataConnector.AccessDate;
            }
        }
        #region Control values => Control Values

        private string TenantUrl
        {
            get => this.txtTenant.Text;
            set => this.txtTenant.Text = value;
        }

        private string ClientID
        {
            get => this.txtClientId.Text;
            set => this.txtClientId.Text = value;
        }

        private string ClientSecret
        {
            get => this.pwdClientSecret.Password;
            set => this.pwdClientSecret.Password = value;
        }

        private string RedirectURI
        {
            get => this.txtRedirectUri.Text;
            set => this.txtRedirectUri.Text = value;
        }

        #endregion

        /// <summary>
        /// Because this is an async void event handler, every exception is caught here, since none
        /// could reach a caller. Cancellation is ignored, and the finally block refreshes the
        /// status display whatever the outcome.
        /// </summary>
        private async void ctlOAuthStatus_AuthorizeRequest(object sender, EventArgs e)
        {
            try
            {
                Cancel();

                if (!Validate())
                    return;

                _cts = new CancellationTokenSource();

                // The clone takes its project from the base connector and its settings from the
                // form. The working connector gets a session only when authorization succeeds and
                // authenticator_OAuth2Authenticated runs.
                var tempDataConnector = new QlikCloudDataConnector
                {
                    Project = base.DataConnector.Project
                };
                ApplyTo(tempDataConnector);
                var clientConf = tempDataConnector.BuildOAuth2ClientConfiguration();

                _cts = new CancellationTokenSource();
                _authenticator = new OAuth2Authenticator(
                    tempDataConnector.OAuth2Configuration,
                    clientConf,
                    _cts.Token);

                _authenticator.OAuth2Authenticated += authenticator_OAuth2Authenticated;
                _authenticator.OAuth2ErrorOccured += authenticator_OAuth2ErrorOccured;


                await _authenticator.StartAuthenticateInteractiveAsync();
            }
            catch (OperationCanceledException) { }// it's Ok
            catch (Exception ex)
            {
                var window = Window.GetWindow(this);
                ExceptionDialog.ShowException(ex, "Failed to authenticate", window);
            }
            finally
            {
                ShowStatusAndAccessDate();
            }
        }

        /// <summary>
        /// The returned task does not fail for validation, credential-change or driver errors. Each
        /// of these is reported in a dialog and the method returns normally.
        /// </summary>
        public override async Task Test()
        {
            if (this.DataConnector is null)
                return;

            Cancel();

            if (!Validate())
                return;

            _cts = new CancellationTokenSource();

            var tempDataConnector = new QlikCloudDataConnector
            {
                Project = base.DataConnector.Project
            };

            ApplyTo(tempDataConnector, includeSession: true);

            // Client id and secret are compared exactly, but the tenant URL is compared ignoring
            // case, so "Acme.eu" and "acme.EU" count as unchanged. The redirect URI is not
            // compared.
            var soChanged = tempDataConnector.ClientId != this.CastedDataConnector.ClientId ||
                            tempDataConnector.ClientSecret != this.CastedDataConnector.ClientSecret || 
                            !StringComparer.OrdinalIgnoreCase.Equals(tempDataConnector.TenantUrl, this.CastedDataConnector.TenantUrl);

            // When not busy and the credentials differ from the working connector's, the copied
            // session belongs to the old settings. The user is therefore told to authorize again,
            // and the test stops before the blocking dialog appears.
            if(!this.IsBusy() && soChanged)
            {
                DialogLauncher.OnDialogClosed();
                MessageDialogs.ShowError(Localize("Please first complete the existing Authorisation on the 'Connection' tab using the current settings."), this);
                return;
            }

            // The dialog gets the same cancellation source that the driver call uses below.
            DialogLauncher.ShowBlockingDialog(Localize("Connection is not establised. Plean check network connection"), _cts, GetOwnerWindow(), 200);

            Loggers.MutableState.Verbose("Attempt Connection Test using a QlikCloudDriver and Connector clone ({TempConnectorSameAsIsApplied}, {AreClientCredentialsChanged})", this.IsBusy(), soChanged);

            // The clone takes the working connector's mutable state before the driver runs. The
            // finally block copies it back, so state the driver changes reaches the working
            // connector after success, failure or cancellation.
            await tempDataConnector.CopyMutableStateFrom(this.CastedDataConnector);

            try
            {
                var restDriver = new Morph.DataDrivers.Qlik.QlikCloudDriver(tempDataConnector);
                await restDriver.TestConnection(_cts.Token);

                DialogLauncher.OnDialogClosed();
                MessageDialogs.ShowInformation(Localize("Qlik Cloud Odata feed is (seemingly) OK and valid."), this);

            }
            catch (OperationCanceledException) when (_cts.IsCancellationRequested) { }
            catch (Exception ex)
            {
                Loggers.Connectors.Error(ex, "QlikCloudDataConnectorControl: Failed Qlik Cloud Odata feed connection testing");

                DialogLauncher.OnDialogClosed();
                var window = Window.GetWindow(this);
                ExceptionDialog.ShowException(ex, "Failed Qlik Cloud Odata feed connection testing", window);
            }
            finally
            {
                Loggers.MutableState.Verbose("Interrogating the CastedDataConnector after TestConnection()");
                await CastedDataConnector.CopyMutableStateFrom(tempDataConnector);
            }
        }

        public override void Cancel()
        {
            // The null check covers calls made before any operation has created a source.
            _cts?.Cancel();
        }

        private void authenticator_OAuth2ErrorOccured(object sender, Morph.DataDrivers.OAuth2.Model.OAuth2ErrorEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                // A retryable error shows nothing, so the authenticator can keep waiting. A final
                // error is shown, listeners are notified, and the status is refreshed.
                if (!e.CanRetry)
                {
                    var window = Window.GetWindow(this);
                    ExceptionDialog.ShowException(e.Error, window);
                    OnChanged(System.EventArgs.Empty);
                    ShowStatusAndAccessDate();
                }
                // else show nothing...
                // if we return not authenticated - OAuth2Authenticator will retry with same URL
            });
        }

        private void authenticator_OAuth2Authenticated(object sender,
            Morph.DataDrivers.OAuth2.Model.OAuth2AuthenticatedEventArgs e)
        {
            // invoke on main thread
            this.Dispatcher.Invoke(() =>
            {
                // Records the new session, marks the connector authorized, and stamps it with the
                // local time. Listeners are notified after the display has been refreshed.
                CastedDataConnector.OAuth2Session = e.OAuth2Session;
                CastedDataConnector.WasAuthorized = true;
                CastedDataConnector.AccessDate = DateTime.Now;

                ShowStatusAndAccessDate();

                OnChanged(System.EventArgs.Empty);
            });
        }

        private void ShowStatusAndAccessDate()
        {
            // Both the status text and the OAuth status control follow the working connector's
            // WasAuthorized flag.
            if (CastedDataConnector.WasAuthorized == true)
                this.tbStatus.Text = Localize("Authorised");
            else
                this.tbStatus.Text = Localize("Not authorized ");

            this.ctlOAuthStatus.IsAuthorized = CastedDataConnector.WasAuthorized;

            // The date and authorizer are set only when a session and an access date both exist.
            // Otherwise the status control keeps whatever values it had before.
            if (CastedDataConnector.WasAuthorized && CastedDataConnector.OAuth2Session != null)
            {
                if (CastedDataConnector.AccessDate.HasValue)
                {
                    this.ctlOAuthStatus.AuthorizedOn = CastedDataConnector.AccessDate.Value;
                    this.ctlOAuthStatus.AuthorizedBy = CastedDataConnector.OAuth2Session.AuthorizedBy;
                }
            }

            this.ctlOAuthStatus.ShowStatus();
            SetAvailabilityOfControls();
        }

        private void ctlOAuthStatus_CancelAuthorizationRequest(object sender, System.EventArgs e)
        {
            try
            {
                // Any authorization in progress is cancelled first, and a fresh source is created
                // for later operations. The session, flag and date are then cleared on the working
                // connector itself.
                Cancel();

                _cts = new CancellationTokenSource();

                CastedDataConnector.WasAuthorized = false;
                CastedDataConnector.AccessDate = null;
                CastedDataConnector.OAuth2Session = null;

            }
            catch (OperationCanceledException) { }// it's Ok
            catch (Exception ex)
            {
                var window = Window.GetWindow(this);
                ExceptionDialog.ShowException(ex, "Failed to cancel authorization", window);
            }
            finally
            {
                ShowStatusAndAccessDate();
            }
        }

        private void txtTenant_LostFocus(object sender, RoutedEventArgs e)
        {
            // Rewrites the tenant box with the value from ConformTenantUri each time it loses
            // focus, so the text that Validate and ApplyTo later read is the conformed form.
            this.txtTenant.Text = QlikCloudDataConnector.ConformTenantUri(this.TenantUrl);
        }

        private void chkUseCustomClientId_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private bool UseCustomClientId
        {
            // An indeterminate checkbox (null) counts as unticked, so the default credentials are
            // used.
            get => this.chkUseCustomClientId.IsChecked ?? false;
            set => this.chkUseCustomClientId.IsChecked = value;
        }

        private void SetAvailabilityOfControls()
        {
            // Shows or hides the client id, secret and redirect URI inputs together with their
            // labels, following the checkbox.
            WpfUtil.SetVisibility(UseCustomClientId,
                this.txtClientId,
                this.pwdClientSecret, this.tbClientSecret, this.tbClientId, this.tbRedirectUri, this.txtRedirectUri);
        }
    }
}
