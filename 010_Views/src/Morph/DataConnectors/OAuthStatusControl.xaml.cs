using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Localization;
using Morph.Wpf.Common.Utils;

namespace Morph.DataConnectors;

/// <summary>
/// Displays the authorization status for OAuth connectors and lets the user request access.
/// </summary>
internal partial class OAuthStatusControl : UserControl
{
    public string AuthorizedBy { get; set; } = string.Empty;

    public OAuthStatusControl()
    {
        this.UnauthorizedText = this.Localize("Access is required");
        this.InitializeComponent();
    }

    public bool IsAuthorized { get; set; }

    public DateTime AuthorizedOn { get; set; }

    /// <summary>
    /// Gets or sets the text to be displayed when not yet authorized.
    /// </summary>
    public string UnauthorizedText { get; set; }

    /// <summary>
    /// Shows the current status.
    /// </summary>
    public void ShowStatus()
    {
        WpfUtil.SetVisibility(this.IsAuthorized, this.btnCancel);
        WpfUtil.SetVisibility(!this.IsAuthorized, this.pnlRequestAccess);

        if (!this.IsAuthorized)
        {
            this.lblStatus.Text = this.UnauthorizedText;
            return;
        }

        if (!string.IsNullOrEmpty(this.AuthorizedBy))
        {
            this.lblStatus.Text = string.Format(this.Localize("Authorized by {0} on {1}"), this.AuthorizedBy, this.AuthorizedOn.ToShortDateString());
        }
        else
        {
            this.lblStatus.Text = string.Format(this.Localize("Authorized on {0}"), this.AuthorizedOn.ToShortDateString());
        }
    }

    /// <summary>
    /// Determines whether the information link is shown.
    /// </summary>
    public bool ShowInformationLink
    {
        get { return this.lnkPermissionsInfo.Visibility == Visibility.Visible; }
        set { WpfUtil.SetVisibility(value, this.lnkPermissionsInfo); }
    }

    /// <summary>
    /// Determines whether the authorize button is enabled.
    /// </summary>
    public bool IsAuthorizeButtonEnabled
    {
        get { return this.btnAuthorize.IsEnabled; }
        set { this.btnAuthorize.IsEnabled = value; }
    }

    private void lnkPermissionsInfo_Click(object sender, RoutedEventArgs e)
    {
        this.OnInformationRequest(EventArgs.Empty);
    }

    private void btnAuthorize_Click(object sender, RoutedEventArgs e)
    {
        this.OnAuthorizeRequest(EventArgs.Empty);
    }

    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
        this.OnCancelAuthorizationRequest(EventArgs.Empty);
    }

    // Localizes the text.
    private string Localize(string str)
    {
        return Localizer.Localize(this, str);
    }

    /// <summary>
    /// Occurs when the user has clicked the Authorize button.
    /// </summary>
    public event EventHandler? AuthorizeRequest;

    /// <summary>
    /// Occurs when the user wants to sign out.
    /// </summary>
    public event EventHandler? CancelAuthorizationRequest;

    /// <summary>
    /// Occurs when the link for requested permissions is clicked.
    /// </summary>
    public event EventHandler? InformationRequest;

    /// <summary>
    /// Raises the AuthorizeRequest event.
    /// </summary>
    protected virtual void OnAuthorizeRequest(EventArgs e)
    {
        AuthorizeRequest?.Invoke(this, e);
    }

    /// <summary>
    /// Raises the CancelAuthorizationRequest event.
    /// </summary>
    protected virtual void OnCancelAuthorizationRequest(EventArgs e)
    {
        CancelAuthorizationRequest?.Invoke(this, e);
    }

    /// <summary>
    /// Raises the InformationRequest event.
    /// </summary>
    protected virtual void OnInformationRequest(EventArgs e)
    {
        InformationRequest?.Invoke(this, e);
    }
}
