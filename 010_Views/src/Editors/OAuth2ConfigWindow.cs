/*
 * Edits an OAuth2Configuration. ShowEditor hands in a configuration and a lock flag, the Loaded
 * handler copies the configuration into the controls, and OK validates the controls and writes
 * them back into the configuration object the window holds. Because SetResults writes into that
 * object, a configuration passed in is changed in place on OK. Cancelling leaves it untouched, and
 * ShowEditor returns null. After the Defaults button is used, the returned object is a new
 * instance rather than the caller's.
 */
using Morph.CSContracts;
using Morph.CSContracts.OAuth2;
using Morph.CSContracts.Util;
using System;
using System.Windows;

namespace Editors
{
    /// <summary>
    /// Interaction logic for OAuth2ConfigurationWindow.xaml
    /// </summary>
    internal sealed partial class OAuth2ConfigWindow : DialogWindowBase
    {
        /// <summary>
        /// The configuration being edited. SetValues reads from it and SetResults writes to it, and
        /// DefaultsButton_Click may replace it.
        /// </summary>
        private OAuth2Configuration _config;
        /// <summary>
        /// Read through GetIsNew and set through SetIsNew. When true, the Loaded handler locks the
        /// form and DefaultsButton_Click does nothing.
        /// </summary>
        private bool _isReadOnly;

        public OAuth2ConfigWindow()
        {
            InitializeComponent();

            // This work runs on Loaded rather than in the constructor because ShowEditor sets the
            // configuration and the flag after construction. A null configuration is replaced by a
            // new one so SetValues has something to read.
            Loaded += (sender, args) =>
            {
                WpfUtil.RemoveWindowMinimizeButton(this);
                WpfUtil.RemoveWindowMaximizeButton(this);

                if (GetConfiguration() == null)
                {
                    SetConfiguration(new OAuth2Configuration());
                }

                SetValues();
                if (GetIsNew())
                {
                    SetToReadOnly();
                }
            };
        }

        public OAuth2Configuration GetConfiguration()
        {
            return _config;
        }

        public void SetConfiguration(OAuth2Configuration config)
        {
            _config = config;
        }

        public bool GetIsNew()
        {
            return _isReadOnly;
        }

        public void SetIsNew(bool isReadOnly)
        {
            _isReadOnly = isReadOnly;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // The window can be resized by its grip, and Manual sizing stops it from fitting
            // itself to its content.
            ResizeMode = ResizeMode.CanResizeWithGrip;
            SizeToContent = SizeToContent.Manual;
        }

        private void SetValues()
        {
            SetAuthorizationUrl(GetConfiguration().AuthorizationUrl);
            SetTokenUrl(GetConfiguration().TokenUrl);
            SetRedirectUri(GetConfiguration().RedirectUri);
            SetClientId(GetConfiguration().ClientId);
            SetClientSecret(GetConfiguration().ClientSecret);
            SetUsePkce(GetConfiguration().DontUsePkce);
            SetScopes(GetConfiguration().Scopes);
            SetParameters(GetConfiguration().Parameters);
        }

        /// <summary>
        /// Copies every control back into the configuration. The getters trim the text fields; the
        /// client secret is taken exactly as typed.
        /// </summary>
        private void SetResults()
        {
            GetConfiguration().AuthorizationUrl = GetAuthorizationUrl();
            GetConfiguration().TokenUrl = GetTokenUrl();
            GetConfiguration().RedirectUri = GetRedirectUri();
            GetConfiguration().ClientId = GetClientId();
            GetConfiguration().ClientSecret = GetClientSecret();
            GetConfiguration().DontUsePkce = GetUsePkce();
            GetConfiguration().Scopes = GetScopes();
            GetConfiguration().Parameters = GetParameters();
        }

        /// <summary>
        /// Checks the fields in order and stops at the first failure. Each check is given the
        /// method that selects the tab holding that control, so the failing field can be brought
        /// into view. The client secret and the PKCE check box are not checked here.
        /// </summary>
        private bool ValidateForm()
        {
            if (!authorizationUrlBox.loh(ResourceLookup.aus(167654292), false, GotoSettingsTab))
            {
                return false;
            }

            if (!tokenUrlBox.loh(ResourceLookup.aus(167654396), false, GotoSettingsTab))
            {
                return false;
            }

            if (!redirectUriBox.loh(ResourceLookup.aus(167654380), false, GotoSettingsTab))
            {
                return false;
            }

            if (!clientIdBox.loh(ResourceLookup.aus(167651441), false, GotoSettingsTab))
            {
                return false;
            }

            if (!scopesEditor.yoc(ResourceLookup.aus(167654358), ResourceLookup.aus(167654337), GotoScopesTab))
            {
                return false;
            }

            if (!parametersEditor.acoe(GotoParametersTab))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Text boxes become read-only, and the secret box and PKCE check box are disabled. The
        /// scopes and parameters editors go through their own calls, you() and acpc(true).
        /// SetVisibility is passed false for lockedNoticeButton.
        /// </summary>
        private void SetToReadOnly()
        {
            authorizationUrlBox.IsReadOnly = true;
            tokenUrlBox.IsReadOnly = true;
            redirectUriBox.IsReadOnly = true;
            clientIdBox.IsReadOnly = true;
            clientSecretBox.IsEnabled = false;
            pkceCheckBox.IsEnabled = false;
            scopesEditor.you();
            parametersEditor.acpc(true);
            WpfUtil.SetVisibility(false, new UIElement[] { lockedNoticeButton });
        }

        private void GotoSettingsTab()
        {
            tabs.SelectedItem = tabMain;
        }

        private void GotoScopesTab()
        {
            tabs.SelectedItem = tabScopes;
        }

        private void GotoParametersTab()
        {
            tabs.SelectedItem = tabParameters;
        }

        private void DefaultsButton_Click(object sender, RoutedEventArgs e)
        {
            // Restoring defaults is refused while the form is locked.
            if (GetIsNew())
            {
                return;
            }

            // The configuration is replaced and the controls refilled only when MessageService.gvt
            // returns true.
            if (MessageService.gvt(ResourceLookup.aus(167654205), this))
            {
                SetConfiguration(new OAuth2Configuration());
                SetValues();
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Values are written back only after validation passes, so a rejected form leaves the
            // configuration as it was.
            if (ValidateForm())
            {
                SetResults();
                DialogResult = true;
            }
        }

        private string GetAuthorizationUrl()
        {
            return authorizationUrlBox.Text.Trim();
        }

        private void SetAuthorizationUrl(string v)
        {
            authorizationUrlBox.Text = v;
        }

        private string GetTokenUrl()
        {
            return tokenUrlBox.Text.Trim();
        }

        private void SetTokenUrl(string v)
        {
            tokenUrlBox.Text = v;
        }

        private string GetRedirectUri()
        {
            return redirectUriBox.Text.Trim();
        }

        private void SetRedirectUri(string v)
        {
            redirectUriBox.Text = v;
        }

        private string GetClientId()
        {
            return clientIdBox.Text.Trim();
        }

        private void SetClientId(string v)
        {
            clientIdBox.Text = v;
        }

        private string GetClientSecret()
        {
            return clientSecretBox.Password;
        }

        private void SetClientSecret(string v)
        {
            clientSecretBox.Password = v;
        }

        private bool GetUsePkce()
        {
            // IsChecked.Value needs the check box to hold true or false rather than null.
            return pkceCheckBox.IsChecked.Value;
        }

        private void SetUsePkce(bool pkce)
        {
            pkceCheckBox.IsChecked = pkce;
        }

        private StringCollection GetScopes()
        {
            return scopesEditor.yoi();
        }

        private void SetScopes(StringCollection scopes)
        {
            scopesEditor.yoj(scopes);
        }

        public KeyValuePairCollection GetParameters()
        {
            return parametersEditor.acoh();
        }

        public void SetParameters(KeyValuePairCollection l)
        {
            parametersEditor.acoi(l);
        }

        /// <summary>
        /// Returns the window's configuration when the dialog closes with true, and null otherwise.
        /// ShowDialog returns a nullable bool, so comparing it with true treats both false and null
        /// as a cancel. The owner is set only when one is given.
        /// </summary>
        public static OAuth2Configuration ShowEditor(OAuth2Configuration config, bool isReadOnly, Window owner)
        {
            bool valueToCheckFor1 = true;
            var dialog = new OAuth2ConfigWindow();
            dialog.SetConfiguration(config);
            dialog.SetIsNew(isReadOnly);
            var window = dialog;
            if (owner != null)
            {
                window.Owner = owner;
            }

            var messageResult = window.ShowDialog();

            if (messageResult == valueToCheckFor1)
            {
                return window.GetConfiguration();
            }

            return null;
        }
    }
}
