/*
 * Shows the current license state in one of three grids (registered, trial, or active with support
 * expiry) and offers buttons to request, return, deactivate or sync a license. RefreshStatus reads
 * a fresh status from LicenseProvider on every call and rewrites the texts, colors and grid
 * visibility. Each click handler calls a licensing helper and then queues a focus clear on the
 * dispatcher. Only the sync handler refreshes the display afterwards.
 */
using Morph.CSContracts;
using Morph.CSContracts.Util;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Editors {
    internal sealed partial class LicenseStatusControl : System.Windows.Controls.UserControl {
        public LicenseStatusControl() {
            this.InitializeComponent();
        }

        /// <summary>
        /// Updates the state of the control.
        /// </summary>
        public void RefreshStatus() {
            LicenseStatus licenseState = LicenseProvider.GetLicenseStatus();
            // The title is reset on every call because each branch below appends to it; without
            // the reset, repeated refreshes would stack the suffixes.
            this.TitleText.Text = "Your license is";

            // The licensed check comes first, so a status that is both licensed and trial is shown
            // as licensed.
            if (licenseState.IsLicensed()) {
                this.TitleText.Text += " valid and registered to:";
                this.LeaseText.Text = licenseState.Licensee();

                WpfUtil.SetVisibility(true, this.LeaseGrid);
                WpfUtil.SetVisibility(false, this.ExpiredGrid, this.ActiveGrid);
                // The lease link is hidden when the product's license mode is Lease.
                WpfUtil.SetVisibility(!(AppContext.GetProduct().LicenseMode == LicenseMode.Lease), this.LeaseLink);
            } else if (licenseState.IsTrialLicensed()) {
                this.TitleText.Text += Constants.LicenseStatusTrialText;

                WpfUtil.SetVisibility(true, this.ExpiredGrid);
                WpfUtil.SetVisibility(false, this.LeaseGrid, this.ActiveGrid);
            } else {
                // Any status that is neither licensed nor trial lands here and shows the active
                // grid with support expiry details.
                this.TitleText.Text += licenseState.GetStatus();
                this.LicenseeText.Text = licenseState.GetProduct().Name;
                this.UserText.Text = LicensingUtil.GetUserLogonName();

                DateTime? expirationDate = licenseState.GetExpirationDate();
                // With no expiration date, numDays stays at Int32.MaxValue, which skips the
                // warning branch and uses GetExpirationText instead.
                int numDays = Int32.MaxValue;
                if (expirationDate != null) {
                    // Only the dates are compared, so the time of day is ignored: an expiry
                    // tomorrow gives 1 whatever the hour.
                    numDays = (int)(expirationDate.Value.Date - DateTime.Now.Date).TotalDays;
                }

                // Worked cases: 10 days gives the countdown in normal colors, 5 days gives the
                // countdown highlighted, and 0 or fewer gives the expired text, also highlighted
                // because it is at most 7.
                if (numDays <= 14) {
                    // Create expiring text
                    if (numDays > 0) {
                        this.ExpiryText.Text = "Your support expires in " + ContractsUtil.QuantityString(numDays, "day");
                    } else {
                        this.ExpiryText.Text = "Your support has expired.";
                    }

                    // Create expiring text highlight, if needed.
                    if (numDays <= 7) {
                        // FindResource throws if the key is not found in the resource lookup
                        // chain.
                        this.ExpiryText.Foreground = (Brush)this.FindResource("SemanticDanger");
                        this.ExpiryText.Background = (Brush)this.FindResource("SemanticWarningLight");
                    } else {
                        this.ExpiryText.Foreground = (Brush)this.FindResource("LightText");
                        this.ExpiryText.Background = Brushes.Transparent;
                    }
                } else {
                    this.ExpiryText.Text = licenseState.GetExpirationText();
                    this.ExpiryText.Foreground = (Brush)this.FindResource("MediumText");
                    this.ExpiryText.Background = Brushes.Transparent;
                }

                WpfUtil.SetVisibility(true, this.ActiveGrid);
                WpfUtil.SetVisibility(false, this.ExpiredGrid, this.LeaseGrid);
                WpfUtil.SetVisibility(!(AppContext.GetProduct().LicenseMode == LicenseMode.Lease), this.RenewLink);

                // The same link is labelled for deactivation once the license is activated, or for
                // finding the license otherwise.
                this.RenewLink.LinkText = licenseState.IsActivated() ? "Deactivate License" : "Find This License";
            }
        }

        private void OnRequestLicenseClick(object sender, RoutedEventArgs e) {
            LicenseRequestHelper.Request();
            ClearFocusLater();
        }

        private void OnReturnLicenseClick(object sender, RoutedEventArgs e) {
            LicenseReturnHelper.ReturnLicense();
            ClearFocusLater();
        }

        private void OnDeactivateClick(object sender, RoutedEventArgs e) {
            LicenseDeactivator.Deactivate(null);
            ClearFocusLater();
        }

        private void OnSyncClick(object sender, RoutedEventArgs e) {
            LicenseStatus licenseState = LicenseProvider.GetLicenseStatus();
            if (licenseState.IsLicensed()) {
                // Sync only runs for a licensed state and re-activates using the serial number
                // already on record.
                LicenseActivator.Activate(licenseState.GetSerialNumber(), AppContext.GetProductInfo(), AppContext.GetMachine(), false);

                ClearFocusLater();
                // The display is refreshed so it reflects the state after activation.
                RefreshStatus();
            }
        }

        /// <summary>
        /// Fixes issue where this control appears greyed out until the Licensing Window is resized,
        /// because it turns out the keyboard focus as the user selects the button, so it appears to
        /// the user that the control lost focus, and is still greyed out.
        /// </summary>
        private void ClearFocusLater() {
            // BeginInvoke defers the focus clear until the current click processing is finished,
            // so it runs after the button has taken focus.
            this.Dispatcher.BeginInvoke(new Action(() => {
                Keyboard.ClearFocus();
                FocusManager.SetFocusedElement(this, null);
            }));
        }
    }
}
