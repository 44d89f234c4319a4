/*
 * Shows the license state in one of three panels: licensed (renewable), expired, or active, where
 * active has an expiry countdown. RefreshStatus reads the current license and builds the status
 * text from a base string plus a state-specific suffix. It then shows exactly one panel and hides
 * the other two. In the active state it works out the days left and picks the text and brushes for
 * the countdown. The button handlers call the licensing services and then clear focus; only the
 * renew handler refreshes the view afterwards.
 */
namespace App.Views
{
  using System;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Media;

  using Morph.CSContracts.Util;

  /// <summary>
  /// Interaction logic for LicenseStatusView.xaml
  /// </summary>
  internal sealed partial class LicenseStatusView : UserControl
  {
    /// <summary>
    /// Initializes a new instance of the LicenseStatusView class.
    /// </summary>
    public LicenseStatusView()
    {
      this.InitializeComponent();
    }

    /// <summary>
    /// Refreshes the license status shown in this view.
    /// </summary>
    public void RefreshStatus()
    {
      LicenseInfo license = LicenseManager.GetLicenseInfo();
      // The text is reset on each call, so suffixes added on earlier refreshes do not pile up.
      this.StatusText.Text = StringLookup.Get(1634056311);

      // The renewable check comes before the expired check, so it wins when both are true.
      if (license.IsRenewable())
      {
        this.StatusText.Text += StringLookup.Get(1634199362);
        this.LicenseeText.Text = license.GetLicensee();
        WpfUtil.SetVisibility(true, this.LicensedPanel);
        WpfUtil.SetVisibility(false, this.ExpiredPanel, this.ActivePanel);
        // The lease link is hidden when the settings' LicenseMode is Lease.
        WpfUtil.SetVisibility(AppServices.GetSettings().LicenseMode != LicenseMode.Lease, this.LeaseLink);
        return;
      }

      if (license.IsExpired())
      {
        this.StatusText.Text += StringLookup.Get(1634056295);
        WpfUtil.SetVisibility(true, this.ExpiredPanel);
        WpfUtil.SetVisibility(false, this.LicensedPanel, this.ActivePanel);
        return;
      }

      this.StatusText.Text += license.GetStatusText();
      this.ProductNameText.Text = license.GetProduct().Name;
      this.UserNameText.Text = LicensingUtil.GetUserLogonName();

      DateTime? expirationDate = license.GetExpirationDate();
      // With no expiration date, the count stays at int.MaxValue and goes to the plain expiration
      // text below.
      int daysRemaining = int.MaxValue;
      if (expirationDate.HasValue)
      {
        // Only the date parts are compared, so the result is whole days. Expiring tomorrow gives
        // 1, today gives 0, yesterday gives -1.
        daysRemaining = (int)(expirationDate.Value.Date - DateTime.Now.Date).TotalDays;
      }

      // Example: 10 days shows the count with the moderate brush and a transparent background. 5
      // days uses the two strong brushes. 0 or fewer shows the fixed text, still with the strong
      // brushes.
      if (daysRemaining <= 14)
      {
        if (daysRemaining > 0)
        {
          this.DaysRemainingText.Text = StringLookup.Get(1634056266) + ContractsUtil.QuantityString(daysRemaining, StringLookup.Get(1634089059));
        }
        else
        {
          this.DaysRemainingText.Text = StringLookup.Get(1634056376);
        }

        if (daysRemaining <= 7)
        {
          this.DaysRemainingText.Foreground = (Brush)this.FindResource(StringLookup.Get(1634179891));
          this.DaysRemainingText.Background = (Brush)this.FindResource(StringLookup.Get(1634056364));
        }
        else
        {
          this.DaysRemainingText.Foreground = (Brush)this.FindResource(StringLookup.Get(1634056326));
          // The background is reset here and at 238 because an earlier refresh at 7 days or fewer
          // may have set a brush.
          this.DaysRemainingText.Background = Brushes.Transparent;
        }
      }
      else
      {
        this.DaysRemainingText.Text = license.GetExpirationText();
        this.DaysRemainingText.Foreground = (Brush)this.FindResource(StringLookup.Get(1634056420));
        this.DaysRemainingText.Background = Brushes.Transparent;
      }

      WpfUtil.SetVisibility(true, this.ActivePanel);
      WpfUtil.SetVisibility(false, this.ExpiredPanel, this.LicensedPanel);
      WpfUtil.SetVisibility(AppServices.GetSettings().LicenseMode != LicenseMode.Lease, this.RenewLink);
      // Trial and non-trial licenses get different link text.
      this.RenewLink.LinkText = license.IsTrial() ? StringLookup.Get(1634132426) : StringLookup.Get(1634056388);
    }

    #region EVENT HANDLER
    private void OnActivateClick(object sender, RoutedEventArgs e)
    {
      LicenseActivationService.Activate();
      this.ClearFocus();
    }

    private void OnDeactivateClick(object sender, RoutedEventArgs e)
    {
      LicenseDeactivationService.Deactivate();
      this.ClearFocus();
    }

    private void OnLeaseClick(object sender, RoutedEventArgs e)
    {
      LeaseDialog.Show(null);
      this.ClearFocus();
    }

    private void OnRenewButtonClick(object sender, RoutedEventArgs e)
    {
      LicenseInfo license = LicenseManager.GetLicenseInfo();
      // Nothing happens for a license that is not renewable.
      if (!license.IsRenewable())
      {
        return;
      }

      LicenseRenewalService.Renew(license.GetLicenseKey(), AppServices.GetCurrentProject(), AppServices.GetMainWindow(), false);
      this.ClearFocus();
      // The view is refreshed so it shows the license state after renewal.
      this.RefreshStatus();
    }
    #endregion

    #region UTILITY METHODS
    private void ClearFocus()
    {
      // BeginInvoke defers this until the dispatcher runs queued work after the current click
      // handling.
      this.Dispatcher.BeginInvoke(new Action(() =>
      {
        Keyboard.ClearFocus();
        // Clears logical focus within this element's focus scope, as well as keyboard focus.
        FocusManager.SetFocusedElement(this, null);
      }));
    }
    #endregion
  }
}
