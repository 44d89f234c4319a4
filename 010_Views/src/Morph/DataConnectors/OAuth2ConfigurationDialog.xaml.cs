/*
 * Lets the user view or edit an OAuth2Configuration in a modal window. On load, a missing
 * configuration is replaced with a new one, and ShowProperties copies its values into the
 * controls. If IsReadOnly is set, the controls are then locked. The private properties wrap the
 * controls and trim the text fields, so ShowProperties and Apply copy the same fields in opposite
 * directions. OK runs Validate, which checks fields according to the selected flow and switches to
 * the tab holding the first invalid input. Only after that does Apply write the controls back into
 * Configuration.
 */
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.OAuth2;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.DataConnectors;

/// <summary>
/// Interaction logic for OAuth2ConfigurationDialog.xaml
/// </summary>
internal partial class OAuth2ConfigurationDialog
{
    public OAuth2ConfigurationDialog()
    {
        InitializeComponent();
    }

    public OAuth2Configuration Configuration { get; set; } = null!;

    /// <summary>
    /// Declared with new, so it hides any inherited member of the same name; the dialog reads only
    /// this one, in window_Loaded and UpdateControlsVisibility.
    /// </summary>
    public new bool IsReadOnly { get; set; }

    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);
        ResizeMode = ResizeMode.CanResizeWithGrip;
        SizeToContent = SizeToContent.Manual;
    }

    private void window_Loaded(object? sender, RoutedEventArgs e)
    {
        // Covers a caller that left Configuration null despite its non-null declaration, so
        // ShowProperties and Apply always have an object to use.
        Configuration ??= new OAuth2Configuration();
        ShowProperties();

        if (IsReadOnly)
        {
            MakeReadOnly();
        }
    }

    private void UpdateControlsVisibility()
    {
        WpfUtil.SetVisibility(!IsReadOnly, btnErase);
        // The authorization URL, redirect URI and PKCE option only apply to the Dynamic flow, so
        // they are hidden for every other flow type.
        WpfUtil.SetVisibility(AuthorizationFlow == OAuth2FlowType.Dynamic,
            txtAuthorizationUrl, lblAuthorizationUrl, txtRedirectUri, lblRedirectUri, chkDontUsePkce);
    }

    private void ShowProperties()
    {
        AuthorizationUrl = Configuration.AuthorizationUrl;
        TokenUrl = Configuration.TokenUrl;
        RedirectUri = Configuration.RedirectUri;
        ClientId = Configuration.ClientId;
        ClientSecret = Configuration.ClientSecret;
        DontUsePkce = Configuration.DontUsePkce;
        AuthorizationFlow = Configuration.OAuth2FlowType;
        Scopes = Configuration.Scopes;
        Parameters = Configuration.Parameters;
        // Visibility is refreshed here so it matches the flow type just loaded, including after
        // Erase resets the form.
        UpdateControlsVisibility();
    }

    private void Apply()
    {
        Configuration.AuthorizationUrl = AuthorizationUrl;
        Configuration.TokenUrl = TokenUrl;
        Configuration.RedirectUri = RedirectUri;
        Configuration.ClientId = ClientId;
        Configuration.ClientSecret = ClientSecret;
        Configuration.DontUsePkce = DontUsePkce;
        Configuration.OAuth2FlowType = AuthorizationFlow;
        Configuration.Scopes = Scopes;
        Configuration.Parameters = Parameters;
    }

    private bool Validate()
    {
        // Any flow other than Static requires an authorization URL and a redirect URI, while
        // Static requires a client secret instead; token URL and client ID are required for every
        // flow.
        if (AuthorizationFlow != OAuth2FlowType.Static)
        {
            if (!txtAuthorizationUrl.ValidateInput(Resources.PleaseEnterAuthorizationUrl, false, SelectSettingsTab, false))
            {
                return false;
            }
            if (!txtRedirectUri.ValidateInput(Resources.PleaseEnterRedirectUri, false, SelectSettingsTab, false))
            {
                return false;
            }
        }
        else
        {
            // The password box is checked directly rather than through ValidateInput, so the tab
            // switch and error message are done by hand.
            if (string.IsNullOrEmpty(pwdClientSecret.Password))
            {
                SelectSettingsTab();
                MessageDialogs.ShowError(LocalizeText(Resources.ClientSecretEmpty), this);
                return false;
            }
        }

        // Each check passes a callback that selects the tab holding the failing control, so the
        // user lands on the error; checks stop at the first failure.
        if (!txtTokenUrl.ValidateInput(Resources.PleaseEnterTokenUrl, false, SelectSettingsTab, false))
        {
            return false;
        }

        if (!txtClientId.ValidateInput(Resources.PleaseEnterClientId, false, SelectSettingsTab, false))
        {
            return false;
        }

        if (!ctlScopes.Validate(Resources.PleaseDefineAtLeastOneParameter, Resources.Scopes, SelectScopesTab))
        {
            return false;
        }

        if (!ctlParameters.Validate(SelectParametersTab))
        {
            return false;
        }

        return true;
    }

    private void MakeReadOnly()
    {
        txtAuthorizationUrl.IsReadOnly = true;
        txtTokenUrl.IsReadOnly = true;
        txtRedirectUri.IsReadOnly = true;
        txtClientId.IsReadOnly = true;
        pwdClientSecret.IsEnabled = false;
        chkDontUsePkce.IsEnabled = false;
        ctlScopes.SetReadOnly(false);
        ctlParameters.IsReadOnly = true;
        WpfUtil.SetVisibility(false, btnErase);
    }

    private void SelectSettingsTab()
    {
        tabControl.SelectedItem = tbiSettings;
    }

    private void SelectScopesTab()
    {
        tabControl.SelectedItem = tbiScopes;
    }

    private void SelectParametersTab()
    {
        tabControl.SelectedItem = tbiParameters;
    }

    #region Event Handlers


    private void cboAuthorizationFlow_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        UpdateControlsVisibility();
    }

    private void btnErase_Click(object sender, RoutedEventArgs e)
    {
        if (MessageDialogs.ConfirmYesNo(LocalizeText(Resources.AreYouSureEraseAllInformationIn), this))
        {
            // Erase replaces Configuration with a new instance, so the object the caller passed in
            // is no longer edited, and ShowDialog returns the new one.
            Configuration = new OAuth2Configuration();
            ShowProperties();
        }
    }

    private void btnOK_Click(object sender, RoutedEventArgs e)
    {
        if (Validate())
        {
            // Configuration is written only after every check passes, so a failed OK leaves it
            // unchanged.
            Apply();
            DialogResult = true;
        }
    }

    #endregion

    #region Properties

    private string AuthorizationUrl
    {
        // URL and ID getters trim whitespace, so Apply stores values without leading or trailing
        // spaces; the client secret is not trimmed.
        get => txtAuthorizationUrl.Text.Trim();
        set => txtAuthorizationUrl.Text = value;
    }

    private string TokenUrl
    {
        get => txtTokenUrl.Text.Trim();
        set => txtTokenUrl.Text = value;
    }

    private string RedirectUri
    {
        get => txtRedirectUri.Text.Trim();
        set => txtRedirectUri.Text = value;
    }

    private string ClientId
    {
        get => txtClientId.Text.Trim();
        set => txtClientId.Text = value;
    }

    private string ClientSecret
    {
        get => pwdClientSecret.Password;
        set => pwdClientSecret.Password = value;
    }

    private bool DontUsePkce
    {
        // The null-forgiving access assumes the checkbox never reaches the indeterminate state; a
        // null IsChecked would throw here.
        get => chkDontUsePkce.IsChecked!.Value;
        set => chkDontUsePkce.IsChecked = value;
    }

    private OAuth2FlowType AuthorizationFlow
    {
        // Reads the selected item of the combo box as an OAuth2FlowType; the setter selects the
        // given value.
        get => cboAuthorizationFlow.SelectedEnumValue<OAuth2FlowType>();
        set => cboAuthorizationFlow.Initialize(value, null);
    }

    private StringCollection Scopes
    {
        get => ctlScopes.GetItems();
        set => ctlScopes.SetItems(value);
    }

    /// <summary>
    /// Unlike the other wrappers, Parameters is public and nullable, passing the parameter
    /// control's collection through unchanged.
    /// </summary>
    public KeyValuePairCollection? Parameters
    {
        get => ctlParameters.KeyValuePairCollection;
        set => ctlParameters.KeyValuePairCollection = value;
    }


    #endregion

    public static OAuth2Configuration? ShowDialog(OAuth2Configuration configuration, bool isReadOnly, Window? owner = null)
    {
        var dialog = new OAuth2ConfigurationDialog { Configuration = configuration, IsReadOnly = isReadOnly, Owner = owner };

        if (dialog.ShowDialog() == true)
        {
            // Returns the instance passed in, edited in place by Apply, unless Erase replaced it
            // with a new one.
            return dialog.Configuration;
        }

        return null;
    }
}
