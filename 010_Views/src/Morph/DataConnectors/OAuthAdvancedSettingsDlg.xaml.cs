using System;
using System.Windows;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.DataConnectors;

/// <summary>
/// Lets the user configure a custom application registration (client ID) for OAuth
/// connectors. A client secret can optionally be specified.
/// </summary>
internal partial class OAuthAdvancedSettingsDialog : DialogWindowBase
{
    public OAuthAdvancedSettingsDialog()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// The OAuth configuration whose settings are being edited.
    /// </summary>
    public Morph.CSContracts.OAuth2.OAuth2Configuration? Configuration { get; set; }

    /// <summary>
    /// True if the dialog is used to show the already configured settings and disables editing.
    /// </summary>
    public bool IsReadOnly { get; set; }

    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);
        SizeToContent = SizeToContent.Manual;
    }

    private void window_Loaded(object sender, RoutedEventArgs e)
    {
        if (IsReadOnly)
        {
            this.MakeReadOnly();
            return;
        }

        this.SetAvailabilityOfControls();
    }

    /// <summary>
    /// Validates the different controls on the dialog.
    /// </summary>
    private bool Validate()
    {
        if (this.UseCustomClientId && !this.txtClientId.ValidateInput("Application ID", false, null, false))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Switches the dialog to read-only mode.
    /// </summary>
    private void MakeReadOnly()
    {
        this.chkUseCustomClientId.IsEnabled = false;
        this.txtClientId.IsReadOnly = true;
        this.pwdClientSecret.IsEnabled = false;
        WpfUtil.SetVisibility(false, btnCancel);
        this.btnOk.Content = this.LocalizeText("Close");
    }

    /// <summary>
    /// Sets the availability of the different controls.
    /// </summary>
    private void SetAvailabilityOfControls()
    {
        if (this.IsReadOnly)
        {
            return;
        }

        WpfUtil.EnableControls(this.UseCustomClientId, this.tbClientId, this.txtClientId,
            this.tbClientSecret, this.pwdClientSecret);
    }

    private void chkUseCustomClientId_CheckedUnchecked(object sender, RoutedEventArgs e)
    {
        this.SetAvailabilityOfControls();
    }

    private void btnOk_Click(object sender, RoutedEventArgs e)
    {
        if (this.IsReadOnly || this.Validate())
        {
            this.DialogResult = true;
        }
    }

    private bool UseCustomClientId
    {
        get { return this.chkUseCustomClientId.IsChecked!.Value; }
        set { this.chkUseCustomClientId.IsChecked = value; }
    }

    private string ClientId
    {
        get { return this.txtClientId.Text.Trim(); }
        set { this.txtClientId.Text = value; }
    }

    private string ClientSecret
    {
        // WPF PasswordBox does not support data binding, so the value is retrieved in code.
        get { return this.pwdClientSecret.Password; }
        set { this.pwdClientSecret.Password = value; }
    }

    public static bool ShowDialog(ref bool useCustomClientId, ref string? clientId, ref string? clientSecret,
        bool isReadOnly, Window? owner = null)
    {
        var dlg = new OAuthAdvancedSettingsDialog
        {
            UseCustomClientId = useCustomClientId,
            ClientId = clientId,
            ClientSecret = clientSecret,
            IsReadOnly = isReadOnly,
            Owner = owner
        };

        if (dlg.ShowDialog().GetValueOrDefault(false))
        {
            useCustomClientId = dlg.UseCustomClientId;
            clientId = dlg.ClientId;
            clientSecret = dlg.ClientSecret;
            return true;
        }

        return false;
    }
}
