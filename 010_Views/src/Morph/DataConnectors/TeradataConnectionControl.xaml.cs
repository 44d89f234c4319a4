namespace Morph.DataConnectors
{
   using System;
   using System.Windows;

   using Morph.CSContracts;
   using Morph.CSContracts.DataConnectors;
   using Morph.Wpf.Common.Utils;

   /// <summary>
   /// Interaction logic for TeradataConnectionControl.xaml
   /// </summary>
   internal partial class TeradataConnectionControl : DataConnectorEditorBase
   {
      /// <summary>
      /// Only used to build the example hint text for the server field.
      /// </summary>
      private const string WaterMarkServerUrl = "server.example.com";

      /// <summary>
      /// Initializes a new instance of the TeradataConnectionControl class.
      /// </summary>
      public TeradataConnectionControl()
      {
         this.InitializeComponent();

         // The example server name is passed into the localized server label string, which becomes
         // the placeholder.
         this.txtServerUrl.SetPlaceholder(OdbcStrings.ConnectionString_Server(WaterMarkServerUrl));
      }

      /// <summary>
      /// Gets the DataConnector with casted type
      /// </summary>
      private TeradataDataConnector CastedDataConnector
      {
         // Null when no connector is set or it is another connector type; ShowProperties and
         // ApplyTo then do nothing.
         get { return this.DataConnector as TeradataDataConnector; }
      }

      #region DbConnectionControl

      /// <summary>
      /// Shows the properties of the connection on screen
      /// </summary>
      public override void ShowProperties()
      {
         // Show properties
         if (this.CastedDataConnector != null)
         {
            this.ServerUrl = this.CastedDataConnector.ServerUrl;
            // Must be set before the lines below, because they read AuthenticationType back from
            // the combo box to decide which credentials to load.
            this.AuthenticationType = this.CastedDataConnector.AuthenticationType;
            // Credentials the chosen type does not use are loaded as empty, so hidden fields never
            // hold values from the connector.
            this.UserName = TeradataDataConnector.HasUserName(this.AuthenticationType) ? this.CastedDataConnector.UserName : string.Empty;
            this.Password = TeradataDataConnector.HasPassword(this.AuthenticationType) ? this.CastedDataConnector.Password : string.Empty;
            this.AuthenticationString = TeradataDataConnector.HasAuthenticationString(this.AuthenticationType) ? this.CastedDataConnector.AuthenticationString : string.Empty;
            this.Token = TeradataDataConnector.HasToken(this.AuthenticationType) ? this.CastedDataConnector.Token : string.Empty;
         }

         // Runs even when there is no Teradata connector, so field visibility always matches the
         // current combo selection.
         this.SetAvailabilityOfControls();
      }

      /// <summary>
      /// Validates the connection. Returns true if it is valid, false if not
      /// </summary>
      /// <param name="beforeMessageCallback">The callback to execute before messagebox shows</param>
      /// <returns>Returns true if it is valid, false if not</returns>
      public override bool Validate(Action beforeMessageCallback = null)
      {
         // Stops at the first failing field, so the user sees at most one message per call.
         if (!this.txtServerUrl.ValidateInput(OdbcStrings.ConnectionString_Server(), false, beforeMessageCallback, false)) { return false; }
         // Required checks can differ from the Has* checks used for visibility, so a visible user
         // name or password may still be left empty. The authentication string is not validated.
         if (TeradataDataConnector.IsUserNameRequired(this.AuthenticationType) && !this.txtUserName.ValidateInput(Strings.DataConnectorWebControl_UserName, false, beforeMessageCallback, false)) { return false; }
         if (TeradataDataConnector.IsPasswordRequired(this.AuthenticationType) && !ValidationHelper.ValidatePasswordBox(this.pwdPassword, Strings.DataConnectorWebControl_Password, beforeMessageCallback)) { return false; }
         // The token is validated whenever the type uses one; there is no separate required check
         // for it.
         if (TeradataDataConnector.HasToken(this.AuthenticationType) && !ValidationHelper.ValidatePasswordBox(this.pwdToken, Strings.DataConnectorWebControl_Token, beforeMessageCallback)) { return false; }
         return true;
      }

      /// <summary>
      /// Applies the changes on screen to the property
      /// </summary>
      public override void Apply()
      {
         this.ApplyTo(this.CastedDataConnector);
      }

      /// <summary>
      /// Applies the changes on screen to the data connector passed
      /// </summary>
      /// <param name="dataConnector">The DataConnector to apply the changes to</param>
      public override void ApplyTo(DbDataConnectorBase dataConnector)
      {
         // A null connector or any other connector type is ignored without error.
         var teradataConnector = dataConnector as TeradataDataConnector;
         if (teradataConnector != null)
         {
            teradataConnector.ServerUrl = this.ServerUrl;
            teradataConnector.AuthenticationType = this.AuthenticationType;
            // Switching to a type without, for example, a password stores an empty password, which
            // removes the old one from the connector.
            teradataConnector.UserName = TeradataDataConnector.HasUserName(this.AuthenticationType) ? this.UserName : string.Empty;
            teradataConnector.Password = TeradataDataConnector.HasPassword(this.AuthenticationType) ? this.Password : string.Empty;
            teradataConnector.AuthenticationString = TeradataDataConnector.HasAuthenticationString(this.AuthenticationType) ? this.AuthenticationString : string.Empty;
            teradataConnector.Token = TeradataDataConnector.HasToken(this.AuthenticationType) ? this.Token : string.Empty;
         }
      }

      #endregion

      /// <summary>
      /// Validates the controls availability on screen according to its contents
      /// </summary>
      private void SetAvailabilityOfControls()
      {
         // Each call shows or hides a label together with its input.
         WpfUtil.SetVisibility(TeradataDataConnector.HasUserName(this.AuthenticationType), this.tbUserName, this.txtUserName);
         WpfUtil.SetVisibility(TeradataDataConnector.HasPassword(this.AuthenticationType), this.tbPassword, this.pwdPassword);
         WpfUtil.SetVisibility(TeradataDataConnector.HasAuthenticationString(this.AuthenticationType), this.tbAuthenticationString, this.txtAuthenticationString);
         WpfUtil.SetVisibility(TeradataDataConnector.HasToken(this.AuthenticationType), this.tbToken, this.pwdToken);
      }


      private string ServerUrl
      {
         // Server and user name are trimmed; password, token and authentication string are
         // returned exactly as typed.
         get { return this.txtServerUrl.Text.Trim(); }
         set { this.txtServerUrl.Text = value; }
      }

      private TeradataAuthenticationType AuthenticationType
      {
         get { return this.cboAuthenticationType.SelectedEnumValue<TeradataAuthenticationType>(); }
         set { this.cboAuthenticationType.Initialize(value); }
      }

      private string UserName
      {
         get { return this.txtUserName.Text.Trim(); }
         set { this.txtUserName.Text = value; }
      }

      private string Password
      {
         get { return this.pwdPassword.Password; }
         set { this.pwdPassword.Password = value; }
      }

      private string AuthenticationString
      {
         get { return this.txtAuthenticationString.Text; }
         set { this.txtAuthenticationString.Text = value; }
      }

      private string Token
      {
         get { return this.pwdToken.Password; }
         set { this.pwdToken.Password = value; }
      }

      private void cboAuthenticationType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
      {
         // Validate and ApplyTo also read the selection live, so only visibility needs refreshing
         // here.
         this.SetAvailabilityOfControls();
      }
   }
}
