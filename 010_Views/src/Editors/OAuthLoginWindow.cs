/*
 * Runs an interactive OAuth2 login inside a modal dialog and returns the resulting session token.
 * ShowAuthenticationDialog sets the configuration and client configuration before showing the
 * window. Once the window has loaded, StartAuthentication creates an OAuth2Authenticator with a
 * cancellation token and starts an interactive session, and the Continue button passes the user's
 * typed input to complete it. Authenticator event handlers go through Dispatcher.Invoke before
 * touching the window. Success stores the token and sets DialogResult, and closing the window
 * cancels the token and disposes the authenticator.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts.OAuth2;
using Morph.CSContracts.Util;
using Morph.DataDrivers.OAuth2;
using Morph.DataDrivers.OAuth2.Model;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Editors
{
    internal sealed partial class OAuthLoginWindow : DialogWindowBase
    {
        private OAuth2Configuration configuration;
        private OAuth2ClientConfiguration clientConfiguration;
        private OAuth2SessionToken sessionToken;
        private OAuth2Authenticator authenticator;
        private OAuth2AuthenticateSession authenticateSession;
        /// <summary>
        /// Created in StartAuthentication and cancelled in OnClosed, so the session receives a
        /// cancellation signal when the window goes away.
        /// </summary>
        private CancellationTokenSource cancellationSource;
        public OAuthLoginWindow()
        {
            InitializeComponent();
            UserInputBox.ConfigureWaterMark(Localize(StringTable.bgw(1647198962)));
            Loaded += OnLoaded;
        }

        public OAuth2Configuration GetConfiguration()
        {
            return configuration;
        }

        private void SetConfiguration(OAuth2Configuration value)
        {
            configuration = value;
        }

        public OAuth2ClientConfiguration GetClientConfiguration()
        {
            return clientConfiguration;
        }

        private void SetClientConfiguration(OAuth2ClientConfiguration value)
        {
            clientConfiguration = value;
        }

        public OAuth2SessionToken GetSessionToken()
        {
            return sessionToken;
        }

        private void SetSessionToken(OAuth2SessionToken value)
        {
            sessionToken = value;
        }

        /// <summary>
        /// Manual sizing keeps the window from being sized by its content.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            SizeToContent = SizeToContent.Manual;
        }

        /// <summary>
        /// Cancelling before disposal lets StartAuthentication's catch block detect the
        /// cancellation and skip its error dialog.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            cancellationSource?.Cancel();
            authenticator?.Dispose();
            base.OnClosed(e);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);
            StartAuthentication();
        }

        /// <summary>
        /// As an async void method it has no caller to receive exceptions, so failures are caught
        /// here. Handlers are subscribed before the session starts so that results raised during it
        /// reach them.
        /// </summary>
        private async void StartAuthentication()
        {
            try
            {
                cancellationSource = new CancellationTokenSource();
                authenticator = new OAuth2Authenticator(GetConfiguration(), GetClientConfiguration(), cancellationSource.Token);
                authenticator.OAuth2Authenticated += OnAuthenticated;
                authenticator.OAuth2ErrorOccured += OnAuthenticationError;
                authenticateSession = await authenticator.StartAuthenticateInteractiveAsync();
            }
            catch (Exception ex)
            {
                // Once the window has closed and cancelled the session, there is nothing to report.
                if (cancellationSource?.IsCancellationRequested == true)
                {
                    return;
                }
                MessageDialogs.ShowError(HelperUtil.FlattenException(ex).Message, this);
            }
        }

        private void OnAuthenticationError(object sender, OAuth2ErrorEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                // A retryable error keeps the dialog open and shows the message over it. Otherwise
                // the dialog closes first and the message appears over the owner.
                Window owner = e.CanRetry ? this : Owner;
                if (!e.CanRetry)
                    Close();
                MessageDialogs.ShowError(HelperUtil.FlattenException(e.Error).Message, owner);
            });
        }

        private void OnAuthenticated(object sender, OAuth2AuthenticatedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                SetSessionToken(e.OAuth2Session);
                // Setting DialogResult on a modal window closes it and makes ShowDialog return
                // true.
                DialogResult = true;
            });
        }

        private async void OnContinueClick(object sender, RoutedEventArgs e)
        {
            // Input must pass the required check before anything is sent.
            if (!UserInputBox.ValidateRequired(StringTable.bgw(1647198930), false, null))
                return;

            try
            {
                await authenticator.CompleteWithUserInputAsync(authenticateSession, UserInputBox.Text);
            }
            catch (Exception ex)
            {
                MessageDialogs.ShowError(HelperUtil.FlattenException(ex).Message, this);
            }
        }

        public static OAuth2SessionToken ShowAuthenticationDialog(OAuth2Configuration configuration, OAuth2ClientConfiguration clientConfiguration, Window owner)
        {
            OAuthLoginWindow window = new OAuthLoginWindow();
            window.SetConfiguration(configuration);
            window.SetClientConfiguration(clientConfiguration);
            if (owner != null)
                window.Owner = owner;
            // ShowDialog returns false or null when the window is closed without success, which
            // yields a null token.
            return true == window.ShowDialog() ? window.GetSessionToken() : null;
        }
    }
}
