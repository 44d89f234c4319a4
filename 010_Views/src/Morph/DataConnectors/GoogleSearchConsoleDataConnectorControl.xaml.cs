using System;
using System.Windows;
using Morph.DataDrivers.OAuth2;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Logging;
using Morph.DataDrivers.OAuth2.Model;
using Morph.Wpf.Common.Utils;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Localization;
using Morph.CSContracts.OAuth2;
using Morph.DataDrivers.GoogleApi;
using Morph.DataDrivers.GoogleApi.GoogleSearchConsole;
using Views;

namespace Morph.DataConnectors
{
    /// <summary>
    /// Google Search Console data connector control
    /// </summary>
    internal partial class GoogleSearchConsoleDataConnectorControl : DataConnectorEditor
    {
        private bool _useCustomOAuthApp;
        private string _clientId = string.Empty;
        private string _clientSecret = string.Empty;
        private OAuth2Authenticator _authenticator;
        private CancellationTokenSource _cts;
        private OAuth2RevokeJournal _revokeJournal;

        /// <summary>
        /// default constructor
        /// </summary>
        public GoogleSearchConsoleDataConnectorControl()
         : base()
        {
            InitializeComponent();

            // The journal reads the connector through a delegate, so it always sees the connector
            // assigned at the time it runs, not the one present at construction.
            _revokeJournal = new OAuth2RevokeJournal(
                () => CastedDataConnector,
                RevokeTokenAsync,
                null);
        }

        /// <summary>
        /// gets the casted data connector
        /// </summary>
        private GoogleSearchConsoleDataConnector CastedDataConnector
        {
            get
            {
                return DataConnector as GoogleSearchConsoleDataConnector;
            }
        }

        /// <summary>
        /// gets whether the current data connector can test
        /// </summary>
        public override bool CanTest
        {
            get
            {
                return CastedDataConnector?.WasAuthorized ?? false;
            }
        }

        /// <summary>
        /// show properties for this control
        /// </summary>
        public override async void ShowProperties()
        {
            if (CastedDataConnector == null)
            {
                return;
            }

            // The snapshot is taken before any new sign-in, so the journal can tell tokens issued
            // during this dialog session apart from the ones that were already stored.
            await _revokeJournal.RecordSessionSnapshot();

            // The client id and secret are copied only for a custom app; with the default app the
            // fields keep their previous values, and ApplyTo writes the default credentials
            // anyway.
            _useCustomOAuthApp = !CastedDataConnector.IsDefaultClientId;
            if (_useCustomOAuthApp)
            {
                _clientId = CastedDataConnector.ClientId;
                _clientSecret = CastedDataConnector.ClientSecret;
            }

            SetAvailabilityOfControls();
            ShowStatusAndAccessDate();
        }

        /// <summary>
        /// validate the settings made for this control of the Data Connector
        /// </summary>
        /// <returns>true when the settings are valid</returns>
        public override bool Validate()
        {
            return true;
        }

        /// <summary>
        /// applies the settings
        /// </summary>
        public override async void Apply()
        {
            ApplyTo(CastedDataConnector);
            // ApplyTo runs before CommitApply so the journal sees the final connector state when
            // it decides which recorded tokens are abandoned and must be revoked.
            await _revokeJournal.CommitApply();
        }

        /// <summary>
        /// applies the supplied connection settings to the supplied data connector,
        /// optionally including the current session (used by <see cref="Test"/>)
        /// </summary>
        /// <param name="dataConnector">the data connector to apply the settings to</param>
        /// <param name="includeSession">true when the current session authorization should be applied as well</param>
        private void ApplyTo(GoogleSearchConsoleDataConnector dataConnector, bool includeSession = false)
        {
            if (dataConnector != null)
            {
                dataConnector.ClientId = _useCustomOAuthApp ? _clientId : "YOUR_GOOGLE_CLIENT_ID";
                dataConnector.ClientSecret = _useCustomOAuthApp ? _clientSecret : "YOUR_GOOGLE_CLIENT_SECRET";

                if (includeSession)
                {
                    // The session fields are read from the live connector, so this branch requires
                    // CastedDataConnector to be non-null, which only Test checks.
                    dataConnector.OAuth2Session = CastedDataConnector.OAuth2Session;
                    dataConnector.WasAuthorized = CastedDataConnector.WasAuthorized;
                    dataConnector.AccessDate = CastedDataConnector.AccessDate;
                }
            }
        }

        /// <summary>
        /// cancels any cancellable operations you are doing
        /// </summary>
        public override async void Cancel()
        {
            CancelOperation();
            // The pending sign-in or test is cancelled first so no new session arrives after the
            // journal has committed the cancel.
            await _revokeJournal.CommitCancel();
        }

        /// <summary>
        /// Cancels the current operation
        /// </summary>
        private void CancelOperation()
        {
            _cts?.Cancel();
        }

        /// <summary>
        /// Tests the authentication of the current settings
        /// </summary>
        /// <returns>task</returns>
        public override async Task Test()
        {
            if (CastedDataConnector == null)
            {
                return;
            }

            CancelOperation();
            if (!Validate())
            {
                return;
            }

            // A new source is created after CancelOperation so the blocking dialog and the driver
            // share one token; cancelling from the dialog ends the driver call with
            // OperationCanceledException.
            _cts = new CancellationTokenSource();
            DialogLauncher.ShowBlockingDialog(Localize("Testing the authentication."), _cts, GetOwnerWindow(), 200);

            // Any exception from the driver test, including cancellation, is caught here and never
            // reaches the caller of Test; only the dialog or the log reports it.
            try
            {
                // test with a copy of the current dialog state including the current (possibly interactive) session
                GoogleSearchConsoleDataConnector dummyDC = new GoogleSearchConsoleDataConnector();
                // Testing runs on a throwaway connector built from the dialog state plus the
                // current session, so the live connector's client id and secret stay unchanged
                // until Apply.
                ApplyTo(dummyDC, true);

                using (var driver = new GoogleSearchConsoleCommandDriver(dummyDC))
                {
                    // The null fallback only matters if _cts has been replaced with null while the
                    // await was pending; normally the token from the source created above is used.
                    await driver.Test(_cts?.Token ?? CancellationToken.None);
                }

                DialogLauncher.OnDialogClosed();
                MessageDialogs.ShowInformation(Localize("Testing the authentication finished successfully."), this);
            }
            catch (OperationCanceledException) when (_cts.IsCancellationRequested)
            {
                // operation cancelled
            }
            catch (Exception ex)
            {
                Loggers.Connectors.Error(ex, "Connect failed with error {0}");
                DialogLauncher.OnDialogClosed();
                ExceptionDialog.ShowException(ex, "Testing the authentication.", Window.GetWindow(this));
            }
        }

        /// <summary>
        /// sets the availability of the controls
        /// </summary>
        private void SetAvailabilityOfControls()
        {
            // The OAuth settings button stays disabled while authorized, because changing the
            // client id or secret would not match the session that was issued under the old
            // credentials.
            WpfUtil.EnableControls(!CastedDataConnector.WasAuthorized, btnOAuthSettings);
        }

        /// <summary>
        /// shows the status and possible access date
        /// </summary>
        private void ShowStatusAndAccessDate()
        {
            tbStatus.Text = CastedDataConnector.WasAuthorized ? Localize("Connected and authorized") : Localize("Not connected");

            ctlOAuthStatus.IsAuthorized = CastedDataConnector.WasAuthorized;

            if (CastedDataConnector.WasAuthorized)
            {
                if (CastedDataConnector.AccessDate.HasValue)
                {
                    ctlOAuthStatus.AuthorizedOn = CastedDataConnector.AccessDate.Value;
                }
            }

            ctlOAuthStatus.ShowStatus();
        }

        /// <summary>
        /// handles pressing the OAuth2 settings button
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event arguments</param>
        private void btnOAuthSettings_Click(object sender, RoutedEventArgs e)
        {
            OAuthAdvancedSettingsDialog.ShowDialog(ref _useCustomOAuthApp,
                ref _clientId,
                ref _clientSecret,
                false,
                Window.GetWindow(this));
        }

        /// <summary>
        /// starts the way for authorizing access to the data
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event arguments</param>
        private async void ctlOAuthStatus_AuthorizeRequest(object sender, EventArgs e)
        {
            try
            {
                CancelOperation();
                if (!Validate())
                {
                    return;
                }

                // Project is copied because BuildOAuth2ClientConfiguration may depend on it; the
                // throwaway connector keeps the live connector untouched until the user actually
                // authenticates.
                GoogleSearchConsoleDataConnector dummyDC = new GoogleSearchConsoleDataConnector()
                {
                    Project = DataConnector.Project
                };
                ApplyTo(dummyDC);
                OAuth2ClientConfiguration configuration = dummyDC.BuildOAuth2ClientConfiguration();

                // The authenticator holds this token, so a later CancelOperation (from Test,
                // Cancel, or another authorize request) aborts this interactive sign-in.
                _cts = new CancellationTokenSource();
                _authenticator = new OAuth2Authenticator(dummyDC.OAuth2Configuration, configuration,
                    _cts.Token);
                // Handlers are attached to each new authenticator; results come back through these
                // events, not through the awaited call, which only starts the flow.
                _authenticator.OAuth2Authenticated += authenticator_OAuth2Authenticated;
                _authenticator.OAuth2ErrorOccured += authenticator_OAuth2ErrorOccured;
                await _authenticator.StartAuthenticateInteractiveAsync();
            }
            catch (OperationCanceledException)
            {
                // handle cancellation
            }
            catch (Exception ex)
            {
                ExceptionDialog.ShowException(ex, "authorizing", Window.GetWindow(this));
            }
            finally
            {
                // The finally block refreshes the UI even after a failure or cancellation, but the
                // authorized state itself only changes in the Authenticated handler.
                SetAvailabilityOfControls();
                ShowStatusAndAccessDate();
            }
        }

        /// <summary>
        /// handles an error during authentication
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event arguments</param>
        private void authenticator_OAuth2ErrorOccured(object sender, OAuth2ErrorEventArgs e)
        {
            // Authenticator events may be raised off the UI thread, so all UI and connector
            // updates are marshalled onto the dispatcher.
            this.Dispatcher.Invoke(() =>
            {
                // Retryable errors are ignored here, leaving the authenticator to try again
                // without showing a dialog.
                if (e.CanRetry)
                {
                    return;
                }

                ExceptionDialog.ShowException(e.Error, Window.GetWindow(this));
                OnChanged(EventArgs.Empty);
                ShowStatusAndAccessDate();
            });
        }

        /// <summary>
        /// handles an successful authentication
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event arguments</param>
        private void authenticator_OAuth2Authenticated(object sender, OAuth2AuthenticatedEventArgs e)
        {
            // The async lambda becomes an async void delegate, so Invoke returns at the first
            // await and does not wait for the snapshot to be recorded.
            this.Dispatcher.Invoke(async () =>
            {
                CastedDataConnector.OAuth2Session = e.OAuth2Session;
                CastedDataConnector.WasAuthorized = true;
                CastedDataConnector.AccessDate = DateTime.Now;

                // Recording the snapshot right after storing the new session lets the journal
                // revoke this token if the dialog is later cancelled.
                await _revokeJournal.RecordSessionSnapshot();

                ShowStatusAndAccessDate();
                SetAvailabilityOfControls();
                OnChanged(EventArgs.Empty);
            });
        }

        /// <summary>
        /// revokes the supplied access or refresh token (used by the revoke journal)
        /// </summary>
        /// <param name="accessOrRefreshToken">the token to revoke</param>
        /// <param name="token">cancellation token</param>
        private async Task RevokeTokenAsync(string accessOrRefreshToken, CancellationToken token)
        {
            await GoogleOAuthUtil.RevokeToken(accessOrRefreshToken, token);
        }

        /// <summary>
        /// handles a cancel of the authorization
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event arguments</param>
        private void ctlOAuthStatus_CancelAuthorizationRequest(object sender, EventArgs e)
        {
            try
            {
                if (!MessageDialogs.ConfirmYesNo(Localizer.Localize("Are you sure you want to cancel the current access?"), this))
                {
                    return;
                }

                CancelOperation();
                // A fresh source replaces the cancelled one so later operations do not start with
                // an already-cancelled token.
                _cts = new CancellationTokenSource();
                CastedDataConnector.WasAuthorized = false;
                CastedDataConnector.AccessDate = null;
                CastedDataConnector.OAuth2Session = null;
                // The cleared state is committed as applied so the previous tokens are treated as
                // abandoned and revoked; the journal is then replaced and re-snapshotted, so the
                // empty state becomes the new baseline.
                _revokeJournal.CommitApplySync();
                _revokeJournal = new OAuth2RevokeJournal(
                    () => CastedDataConnector,
                    RevokeTokenAsync,
                    null);
                _revokeJournal.RecordSessionSnapshotSync();
            }
            catch (OperationCanceledException)
            {
                // handle cancellation
            }
            catch (Exception ex)
            {
                Loggers.Connectors.Error(ex, "Connect failed with error {0}");
                ExceptionDialog.ShowException(ex, "Revoking of current token.", Window.GetWindow(this));
            }
            finally
            {
                SetAvailabilityOfControls();
                ShowStatusAndAccessDate();
            }
        }

        /// <summary>
        /// shows the information for this authorization method.
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event arguments</param>
        private void ctlOAuthStatus_InformationRequest(object sender, EventArgs e)
        {
            InfoDialogHelper.ShowInformation("Authorization",
                Localize("To get status, you must authorize Morph to use your Google Search Console account."),
                Window.GetWindow(this));
        }
    }
}
