/*
 * Tells the user that a verification email was sent to the stored address and offers two buttons.
 * Confirming reveals the license key control. Reporting that no email arrived reveals a fallback
 * email control, which is filled from the service. Either button disables both, so the choice can
 * be made only once. Events from the license key control are forwarded: an installed key moves to
 * LicenseKeyInstalledStepControl, and the start and end of its requests raise Deactivated and
 * Finished.
 */
using Morph.CSContracts;
using Morph.DataDrivers.BridaRen.Model;
using Morph.Wpf.Common.Utils;
using System;
using System.Windows;

namespace Morph.Purchase
{
    internal partial class EmailVerificationStepControl : WizardPage
    {
        public EmailVerificationStepControl()
        {
            InitializeComponent();
        }

        #region IStepControl Methods

        public override void ShowProperties()
        {
            // The license key control receives the whole wizard state as its purchase data.
            ctlLicenseKey.PurchaseData = GetWizardState();

            tbPrompt.Text = string.Format(LocalizeText(Strings.EmailVerificationPrompt), GetWizardState().GetEmailAddress());
        }

        #endregion

        #region Events Handlers

        private void btnConfirmed_Click(object sender, RoutedEventArgs e)
        {
            WpfUtil.SetVisibility(false, ctlFallbackEmail);
            WpfUtil.SetVisibility(true, ctlLicenseKey);

            WpfUtil.EnableControls(false, btnConfirmed, btnNotReceived);
        }

        private void btnNotReceived_Click(object sender, RoutedEventArgs e)
        {
            // SetFallbackEmail is async void, so it returns at its first await. The control is
            // shown immediately and receives its model later, when the request completes.
            SetFallbackEmail();

            WpfUtil.SetVisibility(false, ctlLicenseKey);
            WpfUtil.SetVisibility(true, ctlFallbackEmail);

            WpfUtil.EnableControls(false, btnConfirmed, btnNotReceived);
        }

        private async void SetFallbackEmail()
        {
            try
            {
                var fallbackEmail = await MorphServicesHelper.BuildFallbackEmail(FallbackEmailReason.VerificationEmailNotReceived, GetWizardState().GetOrderRequest());

                ctlFallbackEmail.SetModel(fallbackEmail);
            }
            catch(Exception ex)
            {
                // If the request fails, the control is filled with defaults built from the stored
                // email address, and the exception is then reported.
                ctlFallbackEmail.SetDefaultProperties(GetWizardState().GetEmailAddress());

                Global.HandleException(ex);
            }
        }

        private void ctlLicenseKey_LicenseKeyInstalled(object sender, EventArgs e)
        {
            OnPageChanged(new LicenseKeyInstalledStepControl());
        }

        private void ctlLicenseKey_AsyncRequestStarted(object sender, EventArgs e)
        {
            OnDeactivated(e);
        }

        private void ctlLicenseKey_AsyncRequestCompleted(object sender, EventArgs e)
        {
            OnFinished(e);
        }

        #endregion
    }
}
