/*
 * Edits a Dropbox connector's client credentials, access level and OAuth2 authorization inside the
 * connector editor. ShowProperties loads the connector into private fields and controls, and the
 * advanced settings dialog edits the custom client id and secret by reference. Apply writes
 * everything back through ApplyTo. Authorization runs on a throwaway connector built from the
 * current unapplied settings; the authenticator's success and error events, marshalled onto the UI
 * thread, write the resulting session straight onto the edited connector. An OAuth2RevokeJournal
 * takes session snapshots on load and after each successful authorization, is committed on Apply,
 * and revokes tokens through RevokeTokenAsync.
 */
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Dropbox;
using Morph.DataDrivers.OAuth2;
using Morph.DataDrivers.OAuth2.Model;
using Morph.Wpf.Common.Utils;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Views;

namespace Morph.DataConnectors
{
    /// <summary>
    /// Interaction logic for DropboxDataConnectorControl.xaml
    /// </summary>
    internal partial class DropboxDataConnectorControl : DataConnectorEditor
    {
        /// <summary>
        /// Client id and secret live in fields rather than controls because
        /// OAuthAdvancedSettingsDialog edits them by reference. They are only filled from the
        /// connector when it uses a custom client id.
        /// </summary>
        private bool _useCustomClientId = false;
        private string _clientId = string.Empty;
        private string _clientSecret = string.Empty;
        private OAuth2Authenticator? _authenticator;
        private readonly OAuth2RevokeJournal _revokeJournal;
        /// <summary>
        /// Cancelled and replaced at the start of each authorization, so a new attempt cancels one
        /// that is still waiting.
        /// </summary>
        private CancellationTokenSource _cts = new();

        public DropboxDataConnectorControl()
        {
            InitializeComponent();
            // The journal receives a getter rather than the connector itself, so it always sees
            // the connector currently bound to the editor.
            _revokeJournal = new OAuth2RevokeJournal(
                () => CastedDataConnector,
                RevokeTokenAsync);
        }

        private DropboxDataConnector? CastedDataConnector
        {
            get { return DataConnector as DropboxDataConnector; }
        }

        public override bool CanTest
        {
            // Testing needs an authorized connector; if no Dropbox connector is loaded, this is
            // false.
            get { return CastedDataConnector?.WasAuthorized ?? false; }
        }

        public override void ShowProperties()
        {
            if (CastedDataConnector == null)
            {
                return;
            }

            _revokeJournal.RecordSessionSnapshot();
            FullAccess = CastedDataConnector.FullAccess;
            // When the default client id is in use, the private id and secret fields are left as
            // they were, and ApplyTo later writes the defaults instead.
            _useCustomClientId = CastedDataConnector.IsDefaultClientId == false;
            if (_useCustomClientId)
            {
                _clientId = CastedDataConnector.ClientId!;
                _clientSecret = CastedDataConnector.ClientSecret!;
            }

            // Here the status is taken from whether a session exists, while
            // SetAvailabilityOfControls and UpdateOAuthStatus go by WasAuthorized.
            ctlOAuthStatus.IsAuthorized = CastedDataConnector.OAuth2Session != null;
            if (CastedDataConnector.OAuth2Session != null)
            {
                ctlOAuthStatus.AuthorizedBy = CastedDataConnector.OAuth2Session.AuthorizedBy;
                ctlOAuthStatus.AuthorizedOn = CastedDataConnector.OAuth2Session.AuthorizedOn;
            }
            ctlOAuthStatus.ShowStatus();
            SetAvailabilityOfControls();
        }

        private void SetAvailabilityOfControls()
        {
            tbStatus.Text = CastedDataConnector!.WasAuthorized ? Strings.AuthorizedLabel : Strings.NotAuthorizedLabel;
            // Once authorized, full access and the OAuth settings are locked; the authorization
            // has to be cancelled before either can change.
            WpfUtil.EnableControls(CastedDataConnector.WasAuthorized == false, chkFullAccess);
            WpfUtil.EnableControls(CastedDataConnector.WasAuthorized == false, btnOAuthSettings);
        }

        public override bool Validate()
        {
            return true;
        }

        public override void Apply()
        {
            ApplyTo(CastedDataConnector, true);
            _revokeJournal.CommitApply();
        }

        private void ApplyTo(DropboxDataConnector? dataConnector, bool includeSession)
        {
            if (dataConnector == null)
            {
                return;
            }

            // Example: with the custom flag off, whatever was typed in the advanced dialog is
            // ignored and the built-in default id and secret are written.
            dataConnector.ClientId = _useCustomClientId ? _clientId : DropboxDataConnector.DefaultClientId;
            dataConnector.ClientSecret = _useCustomClientId ? _clientSecret : DropboxDataConnector.DefaultClientSecret;
            dataConnector.FullAccess = FullAccess;
            if (includeSession)
            {
                // The session fields are read from the edited connector. In Apply that is the
                // target itself; in Test they are copied into the test connector.
                dataConnector.OAuth2Session = CastedDataConnector!.OAuth2Session;
                dataConnector.WasAuthorized = CastedDataConnector.WasAuthorized;
                dataConnector.AccessDate = CastedDataConnector.AccessDate;
            }
        }

        private async void ctlOAuthStatus_AuthorizeRequest(object sender, EventArgs e)
        {
            try
            {
                // Cancels a previous attempt that may still be waiting for the user.
                _cts?.Cancel();
                ctlOAuthStatus.IsEnabled = false;
                // The separate connector carries only the project, client credentials and access
                // level, so the edited connector keeps its current session until authentication
                // succeeds.
                var dataConnector = new DropboxDataConnector { Project = DataConnector!.Project };
                ApplyTo(dataConnector, false);

                var oAuth2ClientConfiguration = dataConnector.BuildOAuth2ClientConfiguration();
                _cts = new CancellationTokenSource();
                _authenticator = new OAuth2Authenticator(dataConnector.OAuth2Configuration!, oAuth2ClientConfiguration, _cts.Token);
                _authenticator.OAuth2Authenticated += authenticator_OAuth2Authenticated;
                _authenticator.OAuth2ErrorOccured += authenticator_OAuth2ErrorOccured;
                // The session is stored by the two event handlers, not here.
                await _authenticator.StartAuthenticateInteractiveAsync();
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Cancellation, for example from a newer attempt, is swallowed silently above; any
                // other failure is reported here.
                ExceptionDialog.ShowException(ex, Strings.DropboxAuthorizationFailed, Window.GetWindow(this));
            }
            finally
            {
                ctlOAuthStatus.IsEnabled = true;
                // Raised even after cancellation or failure, so the host re-reads the editor state
                // in every case.
                OnChanged(EventArgs.Empty);
            }
        }

        private void btnOAuthSettings_Click(object sender, RoutedEventArgs e)
        {
            // The three fields are updated by reference; the connector itself only changes on
            // Apply.
            OAuthAdvancedSettingsDialog.ShowDialog(
                ref _useCustomClientId,
                ref _clientId,
                ref _clientSecret,
                false,
                Window.GetWindow(this));
        }

        private void ctlOAuthStatus_CancelAuthorizationRequest(object sender, EventArgs e)
        {
            // Clears the authorization on the edited connector itself, which also unlocks the
            // full-access check box and the settings button.
            CastedDataConnector!.WasAuthorized = false;
            CastedDataConnector.AccessDate = null;
            CastedDataConnector.OAuth2Session = null;
            UpdateOAuthStatus();
            OnChanged(EventArgs.Empty);
        }

        private void authenticator_OAuth2ErrorOccured(object? sender, OAuth2ErrorEventArgs e)
        {
            // Authenticator events may arrive on another thread, so the connector and controls are
            // touched only through the dispatcher.
            Dispatcher.Invoke(() =>
            {
                // Retryable errors leave the current authorization untouched and show nothing.
                if (e.CanRetry)
                {
                    return;
                }
                CastedDataConnector!.WasAuthorized = false;
                CastedDataConnector.AccessDate = null;
                CastedDataConnector.OAuth2Session = null;
                ExceptionDialog.ShowException(e.Error, Window.GetWindow(this));
                OnChanged(EventArgs.Empty);
                UpdateOAuthStatus();
            });
        }

        private void authenticator_OAuth2Authenticated(object? sender, OAuth2AuthenticatedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                CastedDataConnector!.OAuth2Session = e.OAuth2Session;
                CastedDataConnector.WasAuthorized = true;
                // The access date is recorded in local time.
                CastedDataConnector.AccessDate = DateTime.Now;
                UpdateOAuthStatus();
                _revokeJournal.RecordSessionSnapshot(); // captures the newly authorized session
                OnChanged(EventArgs.Empty);
            });
        }

        public override async Task Test()
        {
            if (!Validate())
            {
                return;
            }

            // This source is handed to the blocking progress dialog and checked in the catch
            // filter below, so cancelling from that dialog ends the test quietly.
            var indicatorCts = new CancellationTokenSource();
            try
            {
                var dataConnector = new DropboxDataConnector();
                // The test runs on a copy that includes the session, so unapplied edits can be
                // tested without changing the edited connector.
                ApplyTo(dataConnector, true);
                DialogLauncher.ShowBlockingDialog(Strings.Testing, indicatorCts, GetOwnerWindow(), 200);
                // The driver is disposed as soon as the test finishes or throws.
                using (var driver = new DropboxDriver(dataConnector, Global.FileSessionPool))
                {
                    await driver.TestConnectionAsync(indicatorCts.Token);
                }
                DialogLauncher.OnDialogClosed();
                MessageDialogs.ShowInformation(Strings.ConnectionSuccessfullyTested, this);
            }
            catch (OperationCanceledException) when (indicatorCts.IsCancellationRequested)
            {
            }
            catch (Exception ex)
            {
                // Only cancellation requested through the progress dialog is ignored. Any other
                // exception, including other cancellations, is logged and shown here.
                Loggers.Connectors.Error(ex, Strings.ErrorTestingConnectionState);
                DialogLauncher.OnDialogClosed();
                ExceptionDialog.ShowException(ex, Strings.TestConnectionErrorMessage, Window.GetWindow(this));
            }
        }

        private Task RevokeTokenAsync(string accessOrRefreshToken, CancellationToken token)
        {
            // The connector is read at the moment the journal calls this, not when the journal was
            // created.
            return DropboxDriver.RevokeToken(accessOrRefreshToken, CastedDataConnector!, token);
        }

        private void UpdateOAuthStatus()
        {
            ctlOAuthStatus.IsAuthorized = CastedDataConnector!.WasAuthorized;
            if (CastedDataConnector.WasAuthorized)
            {
                // Falls back to empty when authorized without a session; AuthorizedOn then keeps
                // its previous value. When not authorized, neither value is touched.
                ctlOAuthStatus.AuthorizedBy = CastedDataConnector.OAuth2Session?.AuthorizedBy ?? string.Empty;
                if (CastedDataConnector.OAuth2Session != null)
                {
                    ctlOAuthStatus.AuthorizedOn = CastedDataConnector.OAuth2Session.AuthorizedOn;
                }
            }
            ctlOAuthStatus.ShowStatus();
            SetAvailabilityOfControls();
        }

        private bool FullAccess
        {
            // An indeterminate (null) check box counts as no full access.
            get { return chkFullAccess.IsChecked.HasValue ? chkFullAccess.IsChecked!.Value : false; }
            set { chkFullAccess.IsChecked = value; }
        }
    }
}
