/*
 * Runs an interactive OAuth2 sign-in inside a modal window and returns the session token it
 * produces. When the window loads, StartAuthenticate builds an authenticator from Configuration
 * and ClientConfiguration, subscribes to its success and error events, and starts the interactive
 * session. The user may then type an authorization code, which btnContinue_Click passes to the
 * authenticator together with the stored session. Success stores the token and sets DialogResult.
 * A non-retryable error closes the window with no result. Closing cancels the shared
 * CancellationTokenSource and disposes the authenticator.
 */
using System;
using System.Threading;
using System.Windows;
using Morph.CSContracts.OAuth2;
using Morph.DataDrivers.OAuth2;
using Morph.DataDrivers.OAuth2.Model;
using Views;
using OperationCanceledException = System.OperationCanceledException;

namespace Morph.DataConnectors;

/// <summary>
/// Interaction logic for OAuth2AuthorizationDialog.xaml
/// </summary>
internal partial class OAuth2AuthorizationDialog
{
    private OAuth2Authenticator? _authenticator;
    private OAuth2AuthenticateSession _session;
    private CancellationTokenSource? _cts;

    public OAuth2AuthorizationDialog()
    {
        InitializeComponent();
        txtAuthCode.SetPlaceholder(LocalizeText(Properties.Resources.Pleaseenterauthorizationcodehere));
    }

    /// <summary>
    /// Configuration and ClientConfiguration must be assigned before the window loads, because
    /// StartAuthenticate reads them; the static ShowDialog sets them in its object initializer.
    /// </summary>
    public OAuth2Configuration Configuration { get; private set; } = null!;
    public OAuth2ClientConfiguration ClientConfiguration { get; private set; } = null!;
    public OAuth2SessionToken Session { get; private set; } = null!;

    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);
        SizeToContent = SizeToContent.Manual;
    }

    protected override void OnClosed(EventArgs e)
    {
        // Cancelling before disposing lets a still-pending StartAuthenticate see
        // IsCancellationRequested and skip its error dialog.
        _cts?.Cancel();
        _authenticator?.Dispose();
        base.OnClosed(e);
    }

    private void window_Loaded(object sender, RoutedEventArgs e)
    {
        StartAuthenticate();
    }

    private async void StartAuthenticate()
    {
        try
        {
            _cts = new CancellationTokenSource();
            // The token given here comes from the same source that OnClosed cancels, so closing
            // the window stops the authenticator's work.
            _authenticator = new OAuth2Authenticator(Configuration, ClientConfiguration, _cts.Token);
            _authenticator.OAuth2Authenticated += authenticator_OAuth2Authenticated;
            _authenticator.OAuth2ErrorOccured += authenticator_OAuth2ErrorOccured;
            // The returned session is kept so btnContinue_Click can complete this same session
            // with the code the user typed.
            _session = await _authenticator.StartAuthenticateInteractiveAsync();
        }
        catch (Exception ex)
        {
            // Once the window has closed and cancelled the session, there is nothing to report.
            if (_cts?.IsCancellationRequested == true)
            {
                return;
            }
            ExceptionDialog.ShowException(ex, this);
        }
    }

    /// <summary>
    /// The authentication was not successful
    /// </summary>
    private void authenticator_OAuth2ErrorOccured(object? sender, OAuth2ErrorEventArgs e)
    {
        // Dispatcher.Invoke runs the handler on the window's UI thread, which showing a dialog and
        // calling Close require.
        Dispatcher.Invoke(delegate
        {
            // The exception is shown before Close, so the window is still open to own it.
            ExceptionDialog.ShowException(e.Error, this);

            // When the error allows a retry, the window stays open so the user can enter a code
            // again.
            if (!e.CanRetry)
            {
                Close();
            }
        });
    }

    /// <summary>
    /// The authorization proccess succesfuly completed
    /// </summary>
    private void authenticator_OAuth2Authenticated(object? sender, OAuth2AuthenticatedEventArgs e)
    {
        Dispatcher.Invoke(delegate
        {
            Session = e.OAuth2Session;
            // Setting DialogResult on a modal window closes it, so the static ShowDialog below
            // sees true and returns Session.
            DialogResult = true;
        });
    }

    private async void btnContinue_Click(object sender, RoutedEventArgs e)
    {
        if (!txtAuthCode.ValidateInput(Properties.Resources.Pleaseenterauthorizationcodehere, false, null, false))
        {
            return;
        }

        try
        {
            // _authenticator is set by the Loaded handler before the user can click. The token
            // arrives through the OAuth2Authenticated event, not through this call.
            await _authenticator!.CompleteWithUserInputAsync(_session, txtAuthCode.Text);
        }
        catch (Exception ex)
        {
            ExceptionDialog.ShowException(ex, this);
        }
    }

    public static OAuth2SessionToken? ShowDialog(OAuth2Configuration configuration,
        OAuth2ClientConfiguration clientConfiguration, Window? owner = null)
    {
        var dialog = new OAuth2AuthorizationDialog { Configuration = configuration, ClientConfiguration = clientConfiguration, Owner = owner };

        // A closed window, a cancel or a non-retryable error all leave the result not true, so the
        // method returns null.
        if (dialog.ShowDialog() == true)
        {
            return dialog.Session;
        }

        return null;
    }
}
