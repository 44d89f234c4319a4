/*
 * Edits a Jira data connector in a WPF form whose visible inputs depend on the chosen
 * authentication type (API key, Jira Server user credentials, personal access token or OAuth2) and
 * on a cloud/server selector. ShowProperties copies the connector into the controls, Validate
 * checks the inputs the current type requires, and Apply writes them back through ApplyTo, which
 * also fills throwaway connectors used for authorizing and testing. An OAuth2 authorization builds
 * such a copy without session data and runs an interactive flow. That flow's completion and error
 * events then write the session, access date and site id directly onto the edited connector and
 * refresh the status display. The client id settings live in three fields shared by the advanced
 * settings dialog and ApplyTo, and one cancellation source is shared by the authorization flow and
 * the site id lookup after it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using Morph.DataDrivers.Jira;
using Morph.DataDrivers.OAuth2;
using Morph.DataDrivers.OAuth2.Model;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.OAuth2;
using Morph.CSContracts.Logging;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.DataConnectors
{
   internal partial class JiraDataConnectorControl : DataConnectorEditor
   {
       /// <summary>
       /// True when the connector uses its own OAuth2 client; set from IsDefaultClientId in
       /// ShowProperties, changed by the advanced settings dialog, and read by ApplyTo to choose
       /// which client id and secret to write.
       /// </summary>
       private bool _useCustomClientId;
       /// <summary>
       /// Custom OAuth2 client id and secret; ApplyTo uses them only while _useCustomClientId is
       /// true, and they are not cleared when it turns false.
       /// </summary>
       private string _clientId = string.Empty;
       private string _clientSecret = string.Empty;
       /// <summary>
       /// Cancels the running OAuth2 flow and the site id lookup that follows it; each new
       /// authorization request cancels it and replaces it with a fresh source.
       /// </summary>
       private CancellationTokenSource _cts = new CancellationTokenSource();
       /// <summary>
       /// Authenticator for the most recent authorization request; the two event handlers are
       /// attached to each new instance.
       /// </summary>
       private OAuth2Authenticator _authenticator;

    #region Initialize

       public JiraDataConnectorControl()
       {
          InitializeComponent();
       }

       
       #endregion

    #region Public Methods

       /// <summary>
       /// The edited connector as a JiraDataConnector, or null when none is set or it is another
       /// kind; the members below read and write through it on every access.
       /// </summary>
       private JiraDataConnector CastedDataConnector
       {
          get { return  DataConnector as JiraDataConnector; }
       }

       /// <summary>
       /// Determines if the connection can be tested.
       /// </summary>
       public override bool CanTest 
       {
          get
          {
             // OAuth2 becomes testable only once WasAuthorized is set; the other three types are
             // testable whenever a Jira connector is present, leaving input checks to Validate
             // inside Test.
             return CastedDataConnector != null && ( CastedDataConnector.WasAuthorized 
                 || AuthenticationType == JiraAuthenticationType.ApiKey
                 || AuthenticationType == JiraAuthenticationType.JiraServer
                 || AuthenticationType == JiraAuthenticationType.PersonalAccessToken );
          }
       }
       
       /// <summary>
       /// Reads the properties off the Data Connector and "displays" them on the associated control.
       /// </summary>
       public override void ShowProperties()
       {
          if (CastedDataConnector == null)
          {
             return;
          }

          // The cloud/server choice is loaded before the authentication type so that
          // RefreshAuthCombo at the end filters the combo against the loaded choice.
          JiraCloudOnly = CastedDataConnector.JiraCloudOnly;
          AuthenticationType = CastedDataConnector.AuthenticationType;
          // The site URL is loaded for every type, although ApplyTo writes it back only for API
          // key, Jira Server and personal access token.
          SiteUrl            = CastedDataConnector.SiteUrl;

          if (CastedDataConnector.AuthenticationType == JiraAuthenticationType.ApiKey)
          {
             ApiKey   = CastedDataConnector.ApiKey;
             Email    = CastedDataConnector.UserEmail;
          }

          if (CastedDataConnector.AuthenticationType == JiraAuthenticationType.JiraServer)
          {
             Username         = CastedDataConnector.Username;
             UserPassword     = CastedDataConnector.UserPassword;
          }

          if (CastedDataConnector.AuthenticationType == JiraAuthenticationType.OAuth2)
          {
             // A connector that reports the default client id leaves the custom id and secret
             // fields untouched, so the form keeps whatever they held before.
             _useCustomClientId = !CastedDataConnector.IsDefaultClientId;
             if ( _useCustomClientId )
             {
                _clientId          = CastedDataConnector.ClientId;
                _clientSecret      = CastedDataConnector.ClientSecret;
             }

             // The status control is filled from the stored session, if any, before ShowStatus
             // renders it.
             ctlOAuthStatus.IsAuthorized      = CastedDataConnector.OAuth2Session != null;
             if ( CastedDataConnector.OAuth2Session != null )
             {
                ctlOAuthStatus.AuthorizedBy = CastedDataConnector.OAuth2Session.AuthorizedBy;
                ctlOAuthStatus.AuthorizedOn = CastedDataConnector.OAuth2Session.AuthorizedOn;
             }
             ctlOAuthStatus.ShowStatus();
          }
                
          if (CastedDataConnector.AuthenticationType == JiraAuthenticationType.PersonalAccessToken)
          {
             PersonalAccessToken = CastedDataConnector.PersonalAccessToken;
          }
          
          // Visibility is set from the loaded type first; RefreshAuthCombo then reinitializes the
          // combo with the array chosen by the cloud/server selector and may change the selected
          // type.
          SetAvailabilityOfControls();
          RefreshAuthCombo();
       }

       /// <summary>
       /// Updates the availability of controls.
       /// </summary>
       private void SetAvailabilityOfControls()
       {
          // Requires a Jira connector to be set, since WasAuthorized is read without a null check.
          // Each type shows only its own inputs, and the site URL is hidden for OAuth2, whose site
          // is found by the site id lookup after authorization.
          var isUserCredentials = AuthenticationType == JiraAuthenticationType.JiraServer;
          var isApiKey          = AuthenticationType == JiraAuthenticationType.ApiKey;
          var isPat             = AuthenticationType == JiraAuthenticationType.PersonalAccessToken;

          WpfUtil.SetVisibility(isApiKey, tbApiKey, pwdApiKey, tbEmail, txtEmail);
          WpfUtil.SetVisibility(AuthenticationType == JiraAuthenticationType.OAuth2, btnOAuthSettings, ctlOAuthStatus);
          WpfUtil.SetVisibility(isUserCredentials, tbUserPassword, pwdUserPassword, tbUsername, txtUsername);
          WpfUtil.SetVisibility(isPat, tbPersonalAccessToken, pwdPersonalAccessToken);

          WpfUtil.SetVisibility(isApiKey || isUserCredentials || isPat,
                                txtSiteUrl, tbSiteUrl);

          WpfUtil.EnableControls(AuthenticationType == JiraAuthenticationType.OAuth2 && !CastedDataConnector.WasAuthorized,
                                 btnOAuthSettings);
       
          // Once an authorization exists the OAuth settings button is disabled, so client id
          // changes happen only before authorizing or after the authorization is cancelled.
          WpfUtil.EnableControls(!CastedDataConnector.WasAuthorized,
                                  btnOAuthSettings);
       }

       /// <summary>
       /// Validates the values the user chose.  Returns false if invalid.
       /// </summary>
       public override bool Validate()
       {
          // Checks run in a fixed order and stop at the first failing field, so one problem is
          // reported per call; OAuth2 has no field checks here.
          if (AuthenticationType == JiraAuthenticationType.JiraServer  ||
              AuthenticationType == JiraAuthenticationType.ApiKey ||
              AuthenticationType == JiraAuthenticationType.PersonalAccessToken)
          {
             if (!txtSiteUrl.ValidateInput(ResourceStrings.ResolveString(548589963), false, null, false))
             {
                return false;
             }
          }

          // API key needs both the key and the account email; Jira Server below needs password and
          // username; in both cases the password box is checked first.
          if (AuthenticationType == JiraAuthenticationType.ApiKey)
          {
             if (!ValidationHelper.ValidatePasswordBox(pwdApiKey, "API Key (or Access Token)", null))
             {
                return false;
             }

              if (!txtEmail.ValidateInput(ResourceStrings.ResolveString(548602563), false, null, false))
              {
                  return false;
              }
          }

          if (AuthenticationType == JiraAuthenticationType.JiraServer)
          {
             if (!ValidationHelper.ValidatePasswordBox(pwdUserPassword, "Password", null))
             {
                return false;
             }

              if (!txtUsername.ValidateInput(ResourceStrings.ResolveString(548590012), false, null, false))
              {
                  return false;
              }
          }

          if (AuthenticationType == JiraAuthenticationType.PersonalAccessToken)
          {
             if (!ValidationHelper.ValidatePasswordBox(pwdPersonalAccessToken, "Personal Access Token", null))
             {
                return false;
             }
          }
          return true;
       }

       /// <summary>
       /// Applies the properties to the Data Connector.
       /// </summary>
       public override void Apply()
       {
          // The target is the edited connector itself, so includeSession leaves its existing
          // OAuth2 session values as they are.
          ApplyTo(CastedDataConnector, includeSession: true);
       }

       /// <summary>
       /// Takes the values in this UI and applies it to the passed Data Connector
       /// </summary>
       private void ApplyTo( JiraDataConnector dataConnector, bool includeSession )
       {
          // A null target, as when the edited connector is not a Jira connector, makes the whole
          // call a no-op.
          if (dataConnector == null ) 
          {
             return;
          }

          // Only the fields of the current authentication type are written; values of other types
          // already on the target are left as they were.
          dataConnector.JiraCloudOnly  = JiraCloudOnly;
          dataConnector.AuthenticationType = AuthenticationType;

          if (AuthenticationType == JiraAuthenticationType.ApiKey)
          {
             dataConnector.UserEmail      = Email;
             dataConnector.ApiKey         = ApiKey;
             dataConnector.SiteUrl        = SiteUrl;
          }
          else if (AuthenticationType == JiraAuthenticationType.JiraServer)
          {
             dataConnector.Username       = Username;
             dataConnector.UserPassword   = UserPassword;
             dataConnector.SiteUrl        = SiteUrl;
          }
          else if (AuthenticationType == JiraAuthenticationType.OAuth2)
          {
             // Without a custom client, the literal values here are written in place of the
             // dialog's fields.
             dataConnector.ClientId       = _useCustomClientId ? _clientId : "YOUR_JIRA_CLIENT_ID";
             dataConnector.ClientSecret   = _useCustomClientId ? _clientSecret : "YOUR_JIRA_CLIENT_SECRET";

             // Session values are taken from the edited connector, not the target, so the test
             // copy inherits the current authorization while the authorization flow's copy starts
             // without one.
             if (includeSession)
             {
                dataConnector.OAuth2Session  = CastedDataConnector.OAuth2Session;
                dataConnector.WasAuthorized  = CastedDataConnector.WasAuthorized;
                dataConnector.AccessDate     = CastedDataConnector.AccessDate;
                dataConnector.SiteId         = CastedDataConnector.SiteId;
             }
          }
          else if (AuthenticationType == JiraAuthenticationType.PersonalAccessToken)
          {
             dataConnector.PersonalAccessToken = PersonalAccessToken;
             dataConnector.SiteUrl             = SiteUrl;
          }
       }
       
       #endregion

    #region Events

       /// <summary>
       /// Authorize either using the default client credentials or user-provided ones.
       /// </summary>
       private async void ctlOAuthStatus_AuthorizeRequest(object sender, EventArgs e)
       {
          try
          {
             // Cancelling first stops a flow or site id lookup still running from an earlier
             // request before its source is replaced below.
             _cts?.Cancel();
             // The status control stays disabled until the finally block, so it cannot start a
             // second request while this one is awaited.
             ctlOAuthStatus.IsEnabled = false;
             
             // A throwaway connector carries the form's current, unsaved values, with the project
             // copied from the edited connector, so the edited connector is not touched until the
             // flow completes.
             var cfg = new JiraDataConnector{ Project = DataConnector.Project };
             ApplyTo(cfg, includeSession: false);
             var clientCfg = cfg.BuildOAuth2ClientConfiguration();
             
             _cts              = new CancellationTokenSource();
             // The new token is kept in _cts so that the completion handler's site id lookup can
             // also be cancelled by the next request.
             _authenticator    = new OAuth2Authenticator(cfg.OAuth2Configuration, clientCfg, _cts.Token);
             
             _authenticator.OAuth2Authenticated += authenticator_OAuth2Authenticated;
             _authenticator.OAuth2ErrorOccured  += authenticator_OAuth2ErrorOccured;
             
             // The session is stored by the completion handler, not from this call's result;
             // errors arrive through the error event.
             await _authenticator.StartAuthenticateInteractiveAsync();
          }
          catch (OperationCanceledException)
          { /* ---------- user cancelled ---------- */ }
          catch (Exception ex)
          {
             ExceptionDialog.ShowException(ex, "Failed to authorize", Window.GetWindow(this));
          }
          finally
          {
             // Runs on success, cancellation and error alike, re-enabling the control and raising
             // Changed in every case.
             ctlOAuthStatus.IsEnabled = true;
             OnChanged(EventArgs.Empty);
          }
       }
       
       private void btnOAuthSettings_Click(object sender, RoutedEventArgs e)
       {
           // The dialog receives the three client fields by reference and can overwrite them
           // directly; they reach the connector at the next ApplyTo.
           OAuthAdvancedSettingsDialog.ShowDialog(ref _useCustomClientId, ref _clientId, ref _clientSecret, false, Window.GetWindow(this));
       }
       
       /// <summary>
       /// Cancels the OAuth2 authorization and resets the session values
       /// </summary>
       private void ctlOAuthStatus_CancelAuthorizationRequest(object sender, EventArgs e)
       {
          // Clears the same four session values as a non-retryable OAuth2 error, which makes
          // CanTest false for OAuth2 and re-enables the OAuth settings button through
          // UpdateOAuthStatus.
          CastedDataConnector.WasAuthorized = false;
          CastedDataConnector.AccessDate    = null;
          CastedDataConnector.OAuth2Session = null;
          CastedDataConnector.SiteId        = null;
          UpdateOAuthStatus();
          OnChanged(EventArgs.Empty);
       }
       
       /// <summary>
       /// Authentication attempt failed 
       /// </summary>
       private void authenticator_OAuth2ErrorOccured(object sender, OAuth2ErrorEventArgs e)
       {
          // Dispatcher.Invoke runs the body synchronously on the control's UI thread, where the
          // connector updates, dialog and status control below are handled.
          Dispatcher.Invoke(() => {
             // For a retryable error the session is kept and no dialog is shown, so the flow can
             // try again.
             if (e.CanRetry) return;

             // A non-retryable failure drops any earlier authorization, so the status no longer
             // shows an authorized state.
             CastedDataConnector.WasAuthorized = false;
             CastedDataConnector.AccessDate    = null;
             CastedDataConnector.OAuth2Session = null;
             CastedDataConnector.SiteId        = null;

             ExceptionDialog.ShowException(e.Error,
                                           Window.GetWindow(this));
             OnChanged(EventArgs.Empty);
             UpdateOAuthStatus();
          });
       }

       
       /// <summary>
       /// Fires when the OAuth2 flow completes: stores the session and looks up the Jira site id.
       /// </summary>
       private async void authenticator_OAuth2Authenticated(object sender, OAuth2AuthenticatedEventArgs e)
       {
          try
          {
             // Invoke returns the Task of the async lambda; awaiting it lets exceptions from the
             // site id lookup, which runs after the lambda's first await, reach the catch below.
             await Dispatcher.Invoke(async () =>
             {
                // The session is stored on the edited connector rather than on the authorization
                // copy, and the type is set to OAuth2.
                CastedDataConnector.AuthenticationType   = JiraAuthenticationType.OAuth2;
                CastedDataConnector.OAuth2Session = e.OAuth2Session;
                CastedDataConnector.WasAuthorized = true;
                CastedDataConnector.AccessDate    = DateTime.Now;

                // The driver is built from the edited connector now that it holds the session; the
                // lookup uses _cts, so a new authorization request cancels it.
                using (JiraDriver driver = new JiraDriver(CastedDataConnector))
                {
                   CastedDataConnector.SiteId = await driver.GetAvailableSiteIdAsync(_cts.Token);
                }
                // Changed is raised only after the site id is stored; a failed lookup skips it and
                // leaves the session, WasAuthorized and AccessDate already set.
                OnChanged(EventArgs.Empty);
                UpdateOAuthStatus();
             });
          }
          catch (Exception ex)
          {
             Loggers.Connectors.Error(ex, "OAuth call back failed for Jira.");
             ExceptionDialog.ShowException(ex, "Failed to authorize Jira", Window.GetWindow(this));
          }
       }
       
       /// <summary>
       /// Test and see if the datasource works.
       /// </summary>
       public override async System.Threading.Tasks.Task Test()
       {
          // Invalid input ends the test before any connector or driver is built.
          if (!Validate()) return;

          var cts = new CancellationTokenSource();
          try
          {
             // The test runs against a copy that includes the session, so testing does not change
             // the edited connector.
             var jiraDataConnector = new JiraDataConnector();
             ApplyTo(jiraDataConnector, includeSession: true);

             // The same cancellation source is given to the blocking dialog and to the driver
             // call.
             DialogLauncher.ShowBlockingDialog(Localize(ResourceStrings.ResolveString(548601556)), cts, GetOwnerWindow(), 200);

             using (var driver = new JiraDriver(jiraDataConnector))
             {
                await driver.TestConnectionAsync(cts.Token);
             }
             
             DialogLauncher.OnDialogClosed();
             MessageDialogs.ShowInformation(Localize("JIRA API call successful!"), this);
          }
          catch (OperationCanceledException) when (cts.IsCancellationRequested)
          {
             /* user cancelled */
          }
          catch (Exception ex)
          {
             // Only a cancellation of this test's own source counts as a user cancel; any other
             // OperationCanceledException from the driver falls through to here and is reported as
             // a failure.
             Loggers.Connectors.Error(ex, "API call failed for Jira.");
             DialogLauncher.OnDialogClosed();
             ExceptionDialog.ShowException(ex, "JIRA API call failed", Window.GetWindow(this));
          }
       }

    #endregion Events

    #region Private Methods

       /// <summary>
       /// Updates the OAuth status display
       /// </summary>
       private void UpdateOAuthStatus()
       {
          // The status follows WasAuthorized; AuthorizedBy falls back to an empty string when no
          // session object exists, and AuthorizedOn is then left unchanged.
          ctlOAuthStatus.IsAuthorized   = CastedDataConnector.WasAuthorized;
          
          if (CastedDataConnector.WasAuthorized)
          {
             ctlOAuthStatus.AuthorizedBy   = CastedDataConnector.OAuth2Session?.AuthorizedBy ?? string.Empty;
             if (CastedDataConnector.OAuth2Session != null)
             {
                ctlOAuthStatus.AuthorizedOn   = CastedDataConnector.OAuth2Session.AuthorizedOn;
             }
          }

          ctlOAuthStatus.ShowStatus();
          // Refreshing availability here reapplies the OAuth settings button's enabled state after
          // the authorization changes.
          SetAvailabilityOfControls();
       }

       /// <summary>
       /// Fires when the authentication type changes.
       /// </summary>
       private void cboAuthenticationType_SelectionChanged(object sender, SelectionChangedEventArgs e)
       {
          // The new type only changes the display here; it reaches the connector at the next
          // Apply.
          SetAvailabilityOfControls();
          ctlOAuthStatus.ShowStatus();
          OnChanged(EventArgs.Empty);
       }

    #endregion

    #region Properties

    private JiraAuthenticationType AuthenticationType
    {
       // The type is read from and written to the combo, so the form keeps no separate copy of it.
       get { return cboAuthenticationType.SelectedEnumValue<JiraAuthenticationType>(); }
       set { cboAuthenticationType.Initialize(value, null); }
    }

    private string Email
    {
       // Text inputs are trimmed on read; the password boxes below are returned as typed.
       get { return txtEmail.Text.Trim(); }
       set { txtEmail.Text = value; }
    }
    
    private string ApiKey
    {
       get { return pwdApiKey.Password; }
       set { pwdApiKey.Password = value; }
    }

    private string Username
    {
       get { return txtUsername.Text.Trim(); }
       set { txtUsername.Text = value; }
    }

    private string UserPassword
    {
       get { return pwdUserPassword.Password; }
       set { pwdUserPassword.Password = value; }
    }

    private string SiteUrl
    {
       get { return txtSiteUrl.Text.Trim(); }
       set { txtSiteUrl.Text = value; }
    }
    
    private string PersonalAccessToken
    {
       get { return pwdPersonalAccessToken.Password; }
       set { pwdPersonalAccessToken.Password = value; }
    }

    private bool JiraCloudOnly
    {
       // Index 0 of the selector means cloud and any other index means server; for example,
       // setting false selects index 1.
       get { return rsCloudOrServerSelected.SelectedIndex == 0; }
       set { rsCloudOrServerSelected.SelectedIndex = value ? 0 : 1; }
    }
    
    private void RefreshAuthCombo()
    {
       // With cloud chosen the array taken is ServerOnlyAuthTypes, and with server chosen it is
       // CloudOnlyAuthTypes; it is passed to the combo along with the selection.
       var allowed  = JiraCloudOnly ? JiraDataConnector.ServerOnlyAuthTypes : JiraDataConnector.CloudOnlyAuthTypes;

       // Fall back to OAuth2 / user credentials if the current selection is in that list.
       var fallback = AuthenticationType;
       // If the current type appears in that array, the selection becomes OAuth2 for cloud or
       // JiraServer for server; for example, with cloud chosen and the current type listed in
       // ServerOnlyAuthTypes, the combo ends on OAuth2. Otherwise the current type is kept.
       if (Array.IndexOf(allowed, fallback) >= 0)
       {
          fallback = JiraCloudOnly
                        ? JiraAuthenticationType.OAuth2
                        : JiraAuthenticationType.JiraServer;
       }

       cboAuthenticationType.Initialize(fallback, allowed);
    }
    
    /// <summary>
    /// Switching between cloud and server re-filters the authentication types and may change the
    /// selected one.
    /// </summary>
    private void rsCloudOrServerSelected_SelectionChanged(object sender, StringEventArgs e)
    { RefreshAuthCombo(); }
    #endregion Properties
   }
}
