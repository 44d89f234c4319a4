/*
 * Wizard step that collects the buyer's email address. The address is prefilled from the stored
 * purchase data, or failing that from the current license's customer info. Apply saves the trimmed
 * address into the purchase data. MoveNextAsync then asks the offer service for the offer tied to
 * that address, stores the offer and picks the next step from its type. Pressing Return in the box
 * raises the next-step request.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Morph.DataDrivers.BridaRen;
using Morph.DataDrivers.BridaRen.Model;
using Morph.DataDrivers.BridaRen.Model.Offer;
using Morph.Engine;
using Morph.Engine.Licensing.Types;
using Morph.Licensing;
using Morph.Purchase;

namespace Editors
{
    internal sealed partial class LicenseEmailPage : WizardStepBase
    {
        public LicenseEmailPage()
        {
            InitializeComponent();
            emailBox.AttachWatermarkAction("name@example.com");
        }

        public override bool HasNextButton
        {
            get { return true; }
        }

        public override bool IsAsync
        {
            get { return true; }
        }

        public override void ShowProperties()
        {
            // The stored purchase email wins. License customer info is used only when that email
            // is null or empty, and if the info is null the box keeps its current text.
            if (string.IsNullOrEmpty(GetPurchaseData().Email))
            {
                CustomerInfo licenseInfo = LicenseManager.LicenseInfo.GetCustomerInfo();
                if (licenseInfo != null)
                {
                    SetEmail(licenseInfo.Email);
                }
            }
            else
            {
                SetEmail(GetPurchaseData().Email);
            }
        }

        public override bool Validate()
        {
            return emailBox.ValidateAndSubmitIfValid(Localize("Email"), false, null);
        }

        public override void Apply()
        {
            // MoveNextAsync reads the address from the purchase data rather than from the box, so
            // it sees the trimmed value stored here.
            GetPurchaseData().Email = GetEmail();
        }

        public override async Task<WizardStepBase> MoveNextAsync()
        {
            try
            {
                ReceivedOffer receivedOffer = await OfferService.GetReceivedOfferForEmail(GetPurchaseData().Email);
                // The offer is stored before its type is checked, so it stays in the purchase data
                // even when no next step is found.
                GetPurchaseData().Offer = receivedOffer;
                // A collect-intent offer leads to CollectIntentStepControl and a purchase offer to
                // NewExtendLicenseStepControl. Both branches first copy the offer's
                // RequestCustomerDetails flag into the purchase data, and any other offer type
                // returns null.
                CollectIntentOffer offer = receivedOffer.Offer as CollectIntentOffer;
                if (offer != null)
                {
                    GetPurchaseData().RequestCustomerDetails = offer.RequestCustomerDetails;
                    return new CollectIntentStepControl();
                }
                PurchaseOffer offer2 = receivedOffer.Offer as PurchaseOffer;
                if (offer2 != null)
                {
                    GetPurchaseData().RequestCustomerDetails = offer2.RequestCustomerDetails;
                    return new NewExtendLicenseStepControl();
                }
                return null;
            }
            catch (DataValidationException ex)
            {
                string text = ex.Message;
                // A non-empty validation summary is appended after a blank line, so the dialog
                // shows the message, an empty line, then the summary.
                if (!string.IsNullOrEmpty(ex.ValidationSummary))
                {
                    text = text + "\n\n" + ex.ValidationSummary;
                }

                MessageDialog.ShowError(text, this);
                return null;
            }
            catch (Exception exception)
            {
                // Any other failure goes to the application's exception handler. As in the
                // validation case, the step returns null instead of throwing.
                AppHost.HandleException(exception, null);
                return null;
            }
        }

        private void OnEmailKeyDown(object sender, KeyEventArgs eventArgs)
        {
            if (eventArgs.Key == Key.Return)
            {
                OnNextRequested(EventArgs.Empty);
                // Marked handled so that other handlers do not also process the Return key.
                eventArgs.Handled = true;
            }
        }

        private string GetEmail()
        {
            return emailBox.Text.Trim();
        }

        private void SetEmail(string email)
        {
            emailBox.Text = email;
        }
    }
}
