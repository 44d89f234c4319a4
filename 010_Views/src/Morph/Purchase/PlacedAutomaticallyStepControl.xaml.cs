/*
 * Wizard step for an order placed automatically. The user opens the payment link or confirms
 * payment, then the license-key control, given the shared purchase state, takes over and its
 * events are passed on to the wizard.
 */
using Morph.CSContracts;
using static Morph.DataDrivers.BridaRen.Model.PlaceOrderResult;
using Morph.Wpf.Common.Utils;
using System.Windows;

namespace Morph.Purchase
{
    internal partial class PlacedAutomaticallyStepControl : WizardPage
    {
        public PlacedAutomaticallyStepControl()
        {
            InitializeComponent();
        }

        public override void ShowProperties()
        {
            ctlLicenseKey.PurchaseData = GetWizardState();
        }

        private void btnPay_Click(object sender, RoutedEventArgs e)
        {
            // The browser opens only when the order result has a non-empty payment URL. Either
            // way, the license-key control is then shown and both payment buttons are disabled.
            if (GetWizardState().GetOrderResult() is PlacedAutomaticaly placed &&
                !string.IsNullOrEmpty(placed.PaymentUrl))
            {
                ProcessLauncher.StartProcess(placed.PaymentUrl, null, this);

                WpfUtil.SetVisibility(true, ctlLicenseKey);
                WpfUtil.EnableControls(false, btnPay, btnPaid);
            }
            WpfUtil.SetVisibility(true, ctlLicenseKey);
            WpfUtil.EnableControls(false, btnPay, btnPaid);
        }

        private void btnPaid_Click(object sender, RoutedEventArgs e)
        {
            WpfUtil.SetVisibility(true, ctlLicenseKey);
            WpfUtil.EnableControls(false, btnPay, btnPaid);
        }

        private void ctlLicenseKey_LicenseKeyInstalled(object sender, EventArgs e)
        {
            // Raising PageChanged makes the wizard's LoadStep put this new page in place of the
            // current one.
            OnPageChanged(new LicenseKeyInstalledStepControl());
        }

        private void ctlLicenseKey_AsyncRequestStarted(object sender, EventArgs e)
        {
            // Passed on as Deactivated, which the wizard handles by disabling Next, Back and
            // Cancel until Finished arrives.
            OnDeactivated(e);
        }

        private void ctlLicenseKey_AsyncRequestCompleted(object sender, EventArgs e)
        {
            OnFinished(e);
        }
    }
}
