/*
 * Runs an interactive OAuth2 login inside a modal dialog and returns the resulting session token.
 * ShowLoginDialog sets the provider and client configuration and then calls ShowDialog. On Loaded,
 * StartSessionAsync creates the authenticator with a cancellation token, subscribes to its success
 * and error events, and starts the interactive session. The user then enters an ID or email and
 * clicks, which completes that session. The success handler stores the token and sets
 * DialogResult, which ends the dialog so the caller gets the token; any other way of closing
 * yields null. Event handlers switch onto the window's dispatcher before touching the window, and
 * closing cancels the token and disposes the authenticator.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

using Morph.Controls;
using Morph.CSContracts.OAuth2;
using Morph.CSContracts.Util;
using Morph.DataDrivers.OAuth2;
using Morph.DataDrivers.OAuth2.Model;
using Views;

namespace AnalysisViews
{
    internal sealed partial class OAuthLoginWindow : DialogWindowBase
    {
        // ------------private members-------------
        private OAuth2Configuration         _oauth2Config       = null;
        private OAuth2ClientConfiguration   _oauth2ClientConfig = null;
        /// <summary>
        /// Set only by the success handler, so it stays null unless authentication succeeds.
        /// </summary>
        private OAuth2SessionToken          _savedSesssionToken = null;
        private OAuth2Authenticator         _authenticator      = null;
        /// <summary>
        /// Returned when the interactive start finishes, and passed back to
        /// CompleteWithUserInputAsync when the user clicks.
        /// </summary>
        private OAuth2AuthenticateSession
                                            _session            = null;
        /// <summary>
        /// Cancelled in OnClosed, so an ongoing start stops when the window goes away.
        /// </summary>
        private CancellationTokenSource     _tokenSource        = null;
        // ----------------------------------------
        
        
        // ---------------constructors-------------
        public OAuthLoginWindow()
                            : base()
        {
            InitializeComponent();

            UserInput.SetLabelText(Res.IDorEmail);
            this.Loaded += OAuth2AuthenticatorWindow_Loaded;

        }
        // ----------------------------------------


        // ----------public methods----------------
        public OAuth2Configuration GetProviderConfiguration()
        {
            return _oauth2Config;
        }
        private void SetOAuth2Config(OAuth2Configuration value)
        {
            _oauth2Config = value;
        }
        public OAuth2ClientConfiguration GetClientConfiguration ()
        {
            return _oauth2ClientConfig;
        }
        private void SetOAuth2ClientConfiguration(OAuth2ClientConfiguration value)
        {
            _oauth2ClientConfig = value;
        }
        public OAuth2SessionToken GetSessionToken()
        {
            return _savedSesssionToken;
        }
        private void SetSavedSessionToken(OAuth2SessionToken value)
        {
            _savedSesssionToken = value;
        }
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            this.SizeToContent = SizeToContent.Manual;
        }
        protected override void OnClosed(EventArgs e)
        {
            // The null checks cover a window that closes before Loaded ever created these objects.
            _tokenSource?.Cancel();
            _authenticator?.Dispose();

            base.OnClosed(e);
        }
        // ===================event handlers===============
        private void OAuth2AuthenticatorWindow_Loaded(object sender, EventArgs e)
        {
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMinimizeButton(this);
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMaximizeButton(this);

            // This is a fire-and-forget async void call, so Loaded returns at once while the
            // session starts in the background.
            StartSessionAsync();
        }
        private async void StartSessionAsync()
        {
            try
            {
                _tokenSource = new CancellationTokenSource();
                // Reads the configurations set by ShowLoginDialog; they must be in place before
                // Loaded fires.
                _authenticator = new OAuth2Authenticator(GetProviderConfiguration(), GetClientConfiguration(),
                                                            _tokenSource.Token);
                // Handlers are attached before the start call so that events raised while the
                // session starts are not missed.
                _authenticator.OAuth2Authenticated  += Authenticator_OAuth2Authenticated;
                _authenticator.OAuth2ErrorOccured   += OAuth2_ErrorOccured;
                _session = await _authenticator.StartAuthenticateInteractiveAsync();
            }
            catch (Exception exc)
            {
                // async void: an exception not caught here would escape to the dispatcher, so
                // failures are shown against this window instead.
                // Once the window has closed and cancelled the session, there is nothing to report.
                if (_tokenSource?.IsCancellationRequested == true)
                {
                    return;
                }
                Dialogs.ShowErrorMessage(HelperUtil.FlattenException(exc, null).Message, this);
            }
        }

        private void OAuth2_ErrorOccured (object sender, OAuth2ErrorEventArgs eventArgs)
        {
            Dispatcher.Invoke(() =>
            {
                // A retryable error keeps the dialog open and shows the message over it. Otherwise
                // the dialog closes first and the message is parented to the owner, because this
                // window no longer exists; ShowLoginDialog then returns null.
                Window ownerWindow = eventArgs.CanRetry ? (Window)this : Owner;
                if (!eventArgs.CanRetry)
                {
                    Close();
                }

                Dialogs.ShowErrorMessage(HelperUtil.FlattenException(eventArgs.Error, null).Message, ownerWindow);
            });
        }

        private void Authenticator_OAuth2Authenticated (object sender, OAuth2AuthenticatedEventArgs eventArgs)
        {
            Dispatcher.Invoke(() =>
            {
                SetSavedSessionToken(eventArgs.OAuth2Session);
                // Setting DialogResult on a modal window closes it and makes ShowDialog return
                // true.
                DialogResult = true;
            });
        }

        private async void _authenticator_Click(object sender, RoutedEventArgs e)
        {
            // When validation fails, the click does nothing further and the session stays open.
            if (!UserInput.Validate("User ID or Email", false, null))
            {
                return;
            }

            try
            {
                // Sends the typed text together with the session from StartSessionAsync. An
                // exception here is shown over this window, which stays open so the user can try
                // again.
                await _authenticator.CompleteWithUserInputAsync (_session, UserInput.Text);
            }
            catch (Exception exc)
            {
                Dialogs.ShowErrorMessage(HelperUtil.FlattenException(exc, null).Message, this);
            }
        }
        // ----------------------------------------


        // ---------------public static methods----
        public static OAuth2SessionToken
            ShowLoginDialog (OAuth2Configuration config,
                OAuth2ClientConfiguration defaultClientConfig, Window ownerWindow)
        {
            OAuthLoginWindow window = new OAuthLoginWindow()
            {
                Owner = ownerWindow,
            };
            window.SetOAuth2Config (config);
            window.SetOAuth2ClientConfiguration (defaultClientConfig);

            // ShowDialog returns a nullable bool; only true yields the token, while false or null,
            // such as from closing the window, yields null.
            var result = window.ShowDialog();
            if (result == true)
            {
                return window.GetSessionToken();
            }
            else
            {
                return null;
            }
        }
        // ----------------------------------------
    }
}
