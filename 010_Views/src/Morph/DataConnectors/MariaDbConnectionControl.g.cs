using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media.Animation;
namespace Morph.DataConnectors {
    /// <summary>
    /// MariaDbConnectionControl
    /// </summary>
    internal partial class MariaDbConnectionControl : DataConnectorEditorBase {
        
        /// <summary>
        /// Watermark for the server name textbox.
        /// </summary>
        private const string WaterMarkServerName = "server.example.com";
        
        public MariaDbConnectionControl() {
            InitializeComponent();
            txtServerName.SetPlaceholder(WaterMarkServerName);
        }

        #region PROPERTIES
        
        /// <summary>
        /// The casted data connector.
        /// </summary>
        public Morph.CSContracts.DataConnectors.MariaDbDataConnector CastedDataConnector => (Morph.CSContracts.DataConnectors.MariaDbDataConnector)DataConnector;
        
        #endregion

        #region METHODS
        
        /// <summary>
        /// Show the data connector's proeprties.
        /// </summary>
        public override void ShowProperties() {
            UserName = CastedDataConnector.UserName;
            Password = CastedDataConnector.Password;
            ServerName = CastedDataConnector.ServerName;
            Port = CastedDataConnector.Port;
            DatabaseName = CastedDataConnector.DatabaseName;
            UseLegacyDriver = CastedDataConnector.UseLegacyDriver;
        }
        
        /// <summary>
        /// Apply to the given data connector.
        /// </summary>
        /// <param name="dataConnector">Connector to process.</param>
        public override void ApplyTo(Morph.CSContracts.DataConnectors.DbDataConnectorBase dataConnector) {
            var casted = (Morph.CSContracts.DataConnectors.MariaDbDataConnector)dataConnector;
            casted.UserName = UserName;
            casted.Password = Password;
            casted.ServerName = ServerName;
            casted.Port = Port;
            casted.DatabaseName = DatabaseName;
            casted.UseLegacyDriver = UseLegacyDriver;
        }
        
        public override bool Validate(System.Action beforeMessageCallback = null) {
            if (!numPort.Validate("port", beforeMessageCallback)) {
                return false;
            }
            return true;
        }
        #endregion

        #region PRIVATE PROPERTIES
        
        private string ServerName {
            get {
                return txtServerName.Text.Trim();
            }
            set {
                txtServerName.Text = value;
            }
        }
        
        private int? Port {
            get {
                return numPort.GetValueAsInt();
            }
            set {
                numPort.Value = value;
            }
        }
        
        private string DatabaseName {
            get {
                return txtDatabaseName.Text.Trim();
            }
            set {
                txtDatabaseName.Text = value;
            }
        }
        
        private string UserName {
            get {
                return txtUserName.Text.Trim();
            }
            set {
                txtUserName.Text = value;
            }
        }
        
        private string Password {
            get {
                return pwdPassword.Password;
            }
            set {
                pwdPassword.Password = value;
            }
        }
        
        private bool UseLegacyDriver {
            get {
                return this.chkUseLegacyDriver.IsChecked.Value;
            }
            set {
                this.chkUseLegacyDriver.IsChecked = value;
            }
        }
        #endregion
    }
}
