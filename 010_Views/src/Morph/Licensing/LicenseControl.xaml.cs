/*
 * Shows the current license state in a panel and opens the licensing dialogs from its links.
 * Refresh reads LicenseManager.LicenseInfo and makes one of three grids visible: grdError, grdFree
 * or grdProfessionalOrPlus. For a paid license it also fills in the customer, the user and an
 * expiry or details line, colored by how close the expiry is. Each click handler opens a dialog
 * and then clears focus. The details button also calls Refresh afterwards, so the panel shows the
 * license as it stands once the errors dialog closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Errors;
using Morph.Purchase;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Licensing {
internal partial class LicenseControl : UserControl {
    public LicenseControl() { InitializeComponent(); }

    public void Refresh() {
        var license = LicenseManager.LicenseInfo;
        tbLicense.Text = Localizer.Localize("License: ");

        // A fallback free license also counts as an error in LicenseInfo, so it takes this branch
        // before the free check below can see it.
        if (license.IsError()) {
            tbLicense.Text += Localizer.Localize("Issue");
            tbError.Text = license.GetErrorMessage();
            WpfUtil.SetVisibility(true, grdError);
            WpfUtil.SetVisibility(false, grdFree, grdProfessionalOrPlus);
            // The extend link in the error panel is hidden in Lease mode, the same rule as
            // lnkExtend below.
            WpfUtil.SetVisibility(Global.Configuration.LicenseMode != LicenseMode2.Lease, lnkExtend2);
            return;
        }

        if (license.IsFreeVersion()) {
            tbLicense.Text += Localizer.Localize("Free");
            WpfUtil.SetVisibility(true, grdFree);
            WpfUtil.SetVisibility(false, grdError, grdProfessionalOrPlus);
            return;
        }

        tbLicense.Text += license.GetVersionName();

        var customer = license.GetCustomerInfo();
        tbCustomerName.Text = customer.Name;
        tbUser.Text = LicensingUtil.GetUserLogonName();

        var expirationDate = license.GetExpirationDate();
        // With no expiration date the value stays at int.MaxValue, so it always falls through to
        // the plain details branch.
        var daysToExpiration = int.MaxValue;
        if (expirationDate.HasValue)
            daysToExpiration = (int)(expirationDate.Value.Date - DateTime.Now.Date).TotalDays;

        // 15 or more days shows the license details, 8 to 14 shows a warning-colored countdown,
        // and 7 or fewer also gets the PrimaryColor background; for example, 10 days gives
        // "Expires in" with WarningForegroundBrush on a transparent background.
        if (daysToExpiration <= 14) {
            tbDetails.Text = daysToExpiration > 0
                                 ? string.Format(Localizer.Localize("Expires in {0}"),
                                         daysToExpiration.QuantityString(Localizer.Localize("day")))
                                 : Localizer.Localize("Expired");
            if (daysToExpiration <= 7) {
                tbDetails.Foreground = (Brush)FindResource("WarningBrush");
                tbDetails.Background = (Brush)FindResource("PrimaryColor");
            } else {
                tbDetails.Foreground = (Brush)FindResource("WarningForegroundBrush");
                tbDetails.Background = Brushes.Transparent;
            }
        } else {
            tbDetails.Text = license.GetLicenseDetails();
            tbDetails.Foreground = (Brush)FindResource("SecurityColor");
            tbDetails.Background = Brushes.Transparent;
        }

        WpfUtil.SetVisibility(true, grdProfessionalOrPlus);
        WpfUtil.SetVisibility(false, grdFree, grdError);

        WpfUtil.SetVisibility(Global.Configuration.LicenseMode != LicenseMode2.Lease, lnkExtend);
        // A demo license offers "Purchase" instead of "Extend" on the same link.
        lnkExtend.LinkText = license.IsDemoLicense() ? Localizer.Localize("Purchase") : Localizer.Localize(
                                                                                               "Extend");
    }

    private void lnkRequestKey_Click(object sender, RoutedEventArgs e) {
        TrialKeyDialog.ShowTrialKeyDialog();
        ClearFocus();
    }

    private void lnkBuyOrExtend_Click(object sender, RoutedEventArgs e) {
        PurchaseWizard.ShowPurchaseWizard();
        ClearFocus();
    }

    private void lnkSetupKey_Click(object sender, RoutedEventArgs e) {
        LicenseSetupDialog.ShowLicenseSetupDialog(Window.GetWindow(this));
        ClearFocus();
    }

    private void btnDetails_Click(object sender, RoutedEventArgs e) {
        var license = LicenseManager.LicenseInfo;
        // GetError throws when there is no license error, so the handler does nothing in that
        // case.
        if (!license.IsError())
            return;
        ErrorsDialog.ShowErrorsDialog(license.GetError(), Global.Project, Global.TempPath, false,
            Window.GetWindow(this));
        ClearFocus();
        Refresh();
    }

    private void ClearFocus() {
        // Focus is cleared through the dispatcher queue, so it happens after the current click
        // handling returns rather than inside it.
        Dispatcher.BeginInvoke(() => {
                                   Keyboard.ClearFocus();
                                   FocusManager.SetFocusedElement(this, null);
                               });
    }
}
}
